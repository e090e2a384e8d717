-- Stand-in app server, command cat_ChangeCustomer: moves the session to another customer, then the session tables.
call session_set_customer(@SessionGuid, @CustomerCode, false);
select * from session_row(current_setting('epc.session')::uuid); select * from session_prefs(current_setting('epc.session')::uuid); select * from session_addresses(current_setting('epc.session')::uuid); select code, name from branches order by code; select * from session_alt_accounts(current_setting('epc.session')::uuid);
