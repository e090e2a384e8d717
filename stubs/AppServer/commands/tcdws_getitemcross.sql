-- Stand-in app server, command tcdws_GetItemCross: the cross references of one item.
select competitor as "Competitor", ref_no as "RefNo" from item_cross where item_code = @itemCode order by 1, 2;
