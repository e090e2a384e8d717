-- Stand-in app server, command cat_SendOrder: an order from the lines given as XML, for the session customer.
select send_order(@SessionGuid, @Comments, @xml_lines);
