-- Stand-in app server, command cat_GetActiveListPanels: the active list panels.
select name as "Name" from list_panels where active order by sort;
