-- Stand-in app server, command tcdws_genartshortcuts_getlist: the generic article shortcuts.
select id as "Id", parent_id as "ParentId", name as "Name" from genart_shortcuts order by sort;
