-- Stand-in app server, command cat_AppSearch2_GetModelTypes: the vehicles of one model.
select typ_id as "TypId", name as "ModelType", ccm, ps, period as "Period", engines as "Engines"
from model_types where model_id = @ModelId order by name;
