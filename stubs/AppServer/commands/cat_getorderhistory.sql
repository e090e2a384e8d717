-- Stand-in app server, command cat_GetOrderHistory: the session customer's orders in a date range.
select h."OrderId", h."OrderDate", h."CustomerCode", h."Comments", h."Status", h."OrderValue"
from order_headers() h join sessions s on s.session_guid = @SessionGuid
where h."CustomerCode" = coalesce(nullif(@CustomerCodeFilter, ''), s.customer_code)
    and (not @OnlyPending or h."Status" = 0) and h."OrderDate" >= @DateFrom::date and h."OrderDate" < @DateTo::date + 1
order by 1 desc;
