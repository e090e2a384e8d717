-- Stand-in app server, command cat_appsearch3_getitems: the items of one vehicle and tree node, and their details.
select i.detail_id as "DetailId", i.item_code as "ItemCode", i.description as "Description", i.brand as "Brand",
    i.net_price as "NetPrice", i.gross_price as "GrossPrice", i.image_guid as "ImageGuid"
from found_items(@SearchMode, null, null, @ModelTypeId, @SearchNodeId) i;
select d.detail_id as "DetailId", d.text as "Text"
from found_items(@SearchMode, null, null, @ModelTypeId, @SearchNodeId) i join item_details d using (detail_id);
