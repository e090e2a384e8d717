select * from cart(@SessionGuid, @ZgUserGuid, null);
