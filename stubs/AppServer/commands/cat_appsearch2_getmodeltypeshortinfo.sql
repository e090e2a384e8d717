select * from model_type_info(@TypId);
