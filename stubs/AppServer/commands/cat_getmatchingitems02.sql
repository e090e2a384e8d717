-- Stand-in app server, command cat_GetMatchingItems02: the items that match a pattern or item code, and their details.
select i.detail_id as "DetailId", i.item_code as "ItemCode", i.description as "Description", i.brand as "Brand",
    i.net_price as "NetPrice", i.gross_price as "GrossPrice", i.image_guid as "ImageGuid"
from found_items(@SearchMode, @Pattern, @ItemCode, null, null) i;
select d.detail_id as "DetailId", d.text as "Text"
from found_items(@SearchMode, @Pattern, @ItemCode, null, null) i join item_details d using (detail_id);
