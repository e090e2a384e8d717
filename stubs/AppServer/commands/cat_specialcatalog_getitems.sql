-- Stand-in app server, command cat_SpecialCatalog_GetItems: the items of one special catalogue node, and their details.
select i.detail_id as "DetailId", i.item_code as "ItemCode", i.description as "Description", i.brand as "Brand",
    i.net_price as "NetPrice" from special_nodes s join items i using (item_code) where s.node_code = @NodeCode order by 2;
select d.detail_id as "DetailId", d.text as "Text" from special_nodes s join items i using (item_code)
    join item_details d using (detail_id) where s.node_code = @NodeCode;
