-- Stand-in app server, command cat_User_SetPref: sets one user preference.
insert into user_prefs (zg_user_guid, name, value) values ($2, $3, $4)
on conflict (zg_user_guid, name) do update set value = excluded.value;
