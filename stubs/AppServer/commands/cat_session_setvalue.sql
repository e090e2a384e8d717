-- Stand-in app server, command cat_Session_SetValue: sets one session value, then the session row.
call session_set_value($1, $3, $4);
select * from session_row($1);
