select send_order(@SessionGuid, @Comments, @xml_lines);
