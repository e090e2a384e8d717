-- Stand-in catalogue web service, route {legacy}/{app}/tcdsearch: by itemCode, by pattern (or the full-text ftpattern), or by typid,
-- nodeid ("0": any node) and genarts (comma list). Answered as a JDataSet: Item, ItemDetail.
select i.detail_id as "DetailId", i.item_code as "ItemCode", i.description as "Description", i.brand as "Brand",
    i.net_price as "NetPrice", i.gross_price as "GrossPrice", i.image_guid as "ImageGuid", i.tcd_sup_id, i.tcd_art_nr
from tcd_search(@search_mode, coalesce(nullif(@pattern, ''), @ftpattern), nullif(@itemCode, ''), nullif(@typid, '')::int,
    nullif(@nodeid, '0'), nullif(@genarts, '')) i;
select d.detail_id as "DetailId", d.text as "Text"
from tcd_search(@search_mode, coalesce(nullif(@pattern, ''), @ftpattern), nullif(@itemCode, ''), nullif(@typid, '')::int,
    nullif(@nodeid, '0'), nullif(@genarts, '')) i join item_details d using (detail_id);
