call session_set_value($1, $3, $4);
select * from session_row($1);
