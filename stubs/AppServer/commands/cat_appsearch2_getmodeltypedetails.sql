-- Stand-in app server, command cat_AppSearch2_GetModelTypeDetails: the details of one vehicle in one criteria slot.
select name as "Name", value as "Value" from model_type_details where typ_id = @TypId and crit_slot_id = @CritSlotId order by name;
