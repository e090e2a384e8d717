select id as "Id", parent_id as "ParentId", name as "Name" from type_tree(@ModelTypeId);
