select * from cart(@SessionGuid, @ZgUserGuid, @ItemCode);
