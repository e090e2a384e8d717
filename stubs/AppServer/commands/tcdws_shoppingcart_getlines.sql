-- Stand-in app server, command tcdws_ShoppingCart_GetLines: the user's cart with each item's article keys.
select c.*, i.tcd_sup_id, i.tcd_art_nr from cart(@SessionGuid, @ZgUserGuid, null) c join items i on i.item_code = c."ItemCode";
