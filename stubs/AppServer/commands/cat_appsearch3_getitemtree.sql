with leaf as (select distinct n.* from tree_nodes n join item_nodes i on i.node_id = n.id
    join item_types t using (item_code) where t.typ_id = @ModelTypeId)
select id as "Id", parent_id as "ParentId", name as "Name" from leaf
union select p.id, p.parent_id, p.name from tree_nodes p join leaf on leaf.parent_id = p.id
order by 1;
