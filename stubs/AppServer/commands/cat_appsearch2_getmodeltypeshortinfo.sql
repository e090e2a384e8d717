-- Stand-in app server, command cat_AppSearch2_GetModelTypeShortInfo: the short info of one vehicle.
select * from model_type_info(@TypId);
