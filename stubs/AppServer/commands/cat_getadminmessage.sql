select text from admin_messages order by posted desc limit 1;
