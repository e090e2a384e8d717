-- Stand-in app server, command cat_Activation_Create: a new activation code for a customer.
with a as (insert into activation_codes (code, customer_code, roles)
    values (upper(substr(md5(gen_random_uuid()::text), 1, 12)), @CustomerCode, @Roles) returning *)
select a.customer_code as "CustomerCode", c.name as "CustomerName", a.code as "ActivationCode"
from a join customers c on c.code = a.customer_code;
