-- Stand-in app server, command cat_GetItemSpecs: the specification lines of one item.
select sort_nr as "SortNr", krit_nr as "KritNr", spec_line as "SpecLine" from item_specs where item_code = @itemCode order by 1;
