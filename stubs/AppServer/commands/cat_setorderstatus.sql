-- Stand-in app server, command cat_SetOrderStatus: moves an order from one status to another.
update orders set status = $4 where order_id = $3 and status = $5;
