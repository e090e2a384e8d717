-- Stand-in app server, command cat_WebOrderBrowser_GetHeaders: the web orders of one variant that match a pattern.
select h."OrderId", h."OrderDate", h."CustomerCode", h."Comments", h."Status", h."OrderValue"
from order_headers() h join customers c on c.code = h."CustomerCode"
where h."VariantCode" = @VariantCode and (h."Comments" || ' ' || c.name) ilike '%' || coalesce(@Pattern, '') || '%'
order by 1 desc;
