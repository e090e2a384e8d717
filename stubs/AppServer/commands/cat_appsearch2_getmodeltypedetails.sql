select name as "Name", value as "Value" from model_type_details where typ_id = @TypId and crit_slot_id = @CritSlotId order by name;
