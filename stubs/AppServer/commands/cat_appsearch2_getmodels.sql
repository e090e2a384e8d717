select model_id as "ModelId", name as "Model", period as "Period" from models where make_id = @MakeId order by name;
