-- Stand-in app server, command cat_ShoppingCart_SetLine: sets or removes a cart line, then the count of lines.
insert into cart_lines (zg_user_guid, item_code, qty, add_to_order) values (@ZgUserGuid, @ItemCode, @Qty, @AddToOrder)
on conflict (zg_user_guid, item_code) do update set qty = excluded.qty, add_to_order = excluded.add_to_order;
delete from cart_lines where zg_user_guid = @ZgUserGuid and qty <= 0;
select count(*)::int from cart_lines where zg_user_guid = @ZgUserGuid;
