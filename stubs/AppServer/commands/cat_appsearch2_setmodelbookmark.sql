-- Stand-in app server, command cat_AppSearch2_SetModelBookmark: sets or unsets a vehicle bookmark.
delete from model_bookmarks where zg_user_guid = @ZgUserGuid and entry_type = @EntryType and typ_id = @TypId;
insert into model_bookmarks (zg_user_guid, entry_type, typ_id) select @ZgUserGuid, @EntryType, @TypId where not @Unset;
