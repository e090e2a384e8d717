select url from versions where version > @CurrentVersion order by version desc limit 1;
