delete from cart_lines where zg_user_guid = $2;
