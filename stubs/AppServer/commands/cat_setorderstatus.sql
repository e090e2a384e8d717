update orders set status = $4 where order_id = $3 and status = $5;
