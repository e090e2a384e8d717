-- Stand-in app server, command cat_GetNewVersionUrl_2: the download link of a newer version, if any.
select url from versions where version > @CurrentVersion order by version desc limit 1;
