-- Stand-in catalogue web service, route {url}/{app}/articles/search: one article with its criteria and OEM numbers.
select coalesce(json_agg(json_build_object('supplier_id', a.sup_id, 'article_no', a.art_nr, 'brand_name', i.brand,
    'generic_article_id', a.generic_article_id, 'generic_article_descr', a.generic_article_descr,
    'criteria', (select coalesce(json_agg(json_build_object('prop_id', c.prop_id, 'prop_name', c.prop_name,
        'prop_value', c.prop_value) order by c.prop_id), '[]') from tcd_criteria c where (c.sup_id, c.art_nr) = (a.sup_id, a.art_nr)),
    'oem_numbers', (select coalesce(json_agg(json_build_object('brand_name', o.brand_name, 'ref_number', o.ref_number)), '[]')
        from tcd_oem_numbers o where (o.sup_id, o.art_nr) = (a.sup_id, a.art_nr)))), '[]')::text
from tcd_articles a join items i on (i.tcd_sup_id, i.tcd_art_nr) = (a.sup_id, a.art_nr)
where a.sup_id = @sup_id::smallint and a.art_nr = @art_nr;
