-- Stand-in app server, command cat_LookupEntry_GetLines: the entries of one lookup type.
select code as "Code", description as "Description" from lookup_entries where lookup_type = @LookupType order by description;
