select code as "Code", description as "Description" from lookup_entries where lookup_type = @LookupType order by description;
