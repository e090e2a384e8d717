select typ_id as "TypId", name as "ModelType", ccm, ps, period as "Period", engines as "Engines"
from model_types where model_id = @ModelId order by name;
