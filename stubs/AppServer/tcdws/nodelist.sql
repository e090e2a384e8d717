-- Stand-in catalogue web service, route {url}/{app}/typ/{typid}/nodelist: the item tree of one vehicle with its counts.
select coalesce(json_agg(json_build_object('node_id', t.id, 'name', t.name, 'parent_node_id', t.parent_id,
    'count_items', t.count_items, 'count_children', (select count(*) from type_tree(@typ_id::int) c where c.parent_id = t.id))), '[]')::text
from type_tree(@typ_id::int) t;
