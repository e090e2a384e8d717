select competitor as "Competitor", ref_no as "RefNo" from item_cross where item_code = @itemCode order by 1, 2;
