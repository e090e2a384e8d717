-- Stand-in app server, command cat_ShoppingCart_GetLines: the user's cart.
select * from cart(@SessionGuid, @ZgUserGuid, null);
