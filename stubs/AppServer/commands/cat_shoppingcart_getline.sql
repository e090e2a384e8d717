-- Stand-in app server, command cat_ShoppingCart_GetLine: one line of the user's cart.
select * from cart(@SessionGuid, @ZgUserGuid, @ItemCode);
