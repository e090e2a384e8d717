select c.item_code as "ItemCode", i.description as "Description", c.qty as "QtyInCart", i.net_price as "NetPrice",
    p.net_price as "OperatorNetPrice", c.add_to_order as "AddToOrder", 0::numeric as "LineValue"
from cart_lines c join items i using (item_code) left join sessions s on s.session_guid = @SessionGuid
    left join customer_prices p on p.customer_code = s.customer_code and p.item_code = c.item_code
where c.zg_user_guid = @ZgUserGuid and (@ItemCode::text is null or c.item_code = @ItemCode)
order by 1;
