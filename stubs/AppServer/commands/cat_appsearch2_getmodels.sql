-- Stand-in app server, command cat_AppSearch2_GetModels: the models of one make.
select model_id as "ModelId", name as "Model", period as "Period" from models where make_id = @MakeId order by name;
