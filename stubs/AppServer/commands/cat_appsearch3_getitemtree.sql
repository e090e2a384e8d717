-- Stand-in app server, command cat_AppSearch3_GetItemTree: the item tree of one vehicle.
select id as "Id", parent_id as "ParentId", name as "Name" from type_tree(@ModelTypeId);
