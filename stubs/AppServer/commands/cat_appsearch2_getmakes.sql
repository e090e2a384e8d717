-- Stand-in app server, command cat_AppSearch2_GetMakes: all vehicle makes.
select make_id as "MakeId", name as "Make" from makes order by name;
