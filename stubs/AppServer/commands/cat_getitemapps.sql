-- Stand-in app server, command cat_GetItemApps: with makeId -1 the makes the item fits; else that make's vehicles (with the make columns too).
select distinct mk.make_id as "MakeId", mk.name as "Make", m.name as "Model", t.name as "ModelType", t.ccm, t.ps,
    t.period as "Period", t.engines as "Engines", '' as "Details", t.typ_id as "TypId"
from item_types it join model_types t using (typ_id) join models m using (model_id) join makes mk using (make_id)
where it.item_code = @ItemCode and mk.make_id = @makeId
union
select distinct mk.make_id, mk.name, null::text, null::text, null::int, null::int, null::text, null::text, null::text, null::int
from item_types it join model_types t using (typ_id) join models m using (model_id) join makes mk using (make_id)
where it.item_code = @ItemCode and @makeId = -1
order by 2, 3, 4;
