-- Stand-in app server, command ErpItemData: realtime stock and price of the items that the item query in the same request selects.
select e.item_code as "ItemCode", e.stock as "Stock", e.net_price as "NetPrice"
from found_items(@SearchMode, @Pattern, @ItemCode, @ModelTypeId, @SearchNodeId) i join erp_stock e using (item_code);
