-- Stand-in app server, command cat_GetMatchingPatterns: item codes (and cross references) that start with the pattern.
select item_code as "Pattern" from items where item_code ilike @Pattern || '%'
union select ref_no from item_cross where @TcdMode and ref_no ilike @Pattern || '%'
order by 1 limit 20;
