select name as "Name" from list_panels where active order by sort;
