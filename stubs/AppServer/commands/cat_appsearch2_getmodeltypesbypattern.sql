-- Stand-in app server, command cat_AppSearch2_GetModelTypesByPattern: the vehicles whose short info holds the pattern.
select i.* from model_types t, model_type_info(t.typ_id) i where i."ShortInfo" ilike '%' || @pattern || '%' order by 2;
