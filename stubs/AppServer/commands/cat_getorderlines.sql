-- Stand-in app server, command cat_GetOrderLines: the lines of one order.
select l.item_code as "ItemCode", i.description as "Description", l.qty as "Qty", l.net_price as "NetPrice",
    l.qty * l.net_price as "LineValue"
from order_lines l join items i using (item_code) where l.order_id = @OrderId order by 1;
