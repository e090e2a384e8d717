-- Stand-in app server, command cat_AppSearch2_GetModelBookmarks: the user's bookmarked vehicles of one entry type.
select i.* from model_bookmarks b, model_type_info(b.typ_id) i
where b.zg_user_guid = @ZgUserGuid and b.entry_type = @EntryType order by 1;
