-- Stand-in app server, command cat_ShoppingCart_Clear: empties the user's cart.
delete from cart_lines where zg_user_guid = $2;
