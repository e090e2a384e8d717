select make_id as "MakeId", name as "Make" from makes order by name;
