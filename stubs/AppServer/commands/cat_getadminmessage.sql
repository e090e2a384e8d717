-- Stand-in app server, command cat_GetAdminMessage: the latest admin message.
select text from admin_messages order by posted desc limit 1;
