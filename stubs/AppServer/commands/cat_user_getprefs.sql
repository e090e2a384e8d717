-- Stand-in app server, command cat_User_GetPrefs: the user's preferences.
select name as "Name", value as "Value" from user_prefs where zg_user_guid = $2 order by name;
