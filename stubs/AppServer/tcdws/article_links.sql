-- Stand-in catalogue web service, route {url}/{app}/article-links: the vehicles linked to one article.
select coalesce(json_agg(json_build_object('typ_id', t.typ_id, 'period', t.period, 'carId', t.typ_id,
    'carDesc', t.name, 'cylinderCapacity', t.ccm, 'powerHpFrom', t.ps, 'powerHpTo', t.ps, 'manuId', mk.make_id,
    'manuDesc', mk.name, 'modelId', m.model_id, 'modelDesc', m.name) order by mk.name, m.name, t.name), '[]')::text
from items i join item_types it using (item_code) join model_types t using (typ_id) join models m using (model_id)
    join makes mk using (make_id)
where i.tcd_sup_id = @supplier_id::smallint and i.tcd_art_nr = @article_no;
