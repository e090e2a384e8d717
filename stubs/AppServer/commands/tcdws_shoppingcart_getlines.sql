select c.*, i.tcd_sup_id, i.tcd_art_nr from cart(@SessionGuid, @ZgUserGuid, null) c join items i on i.item_code = c."ItemCode";
