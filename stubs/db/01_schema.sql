-- Stand-in app server database: schema of storage "epc" (one PostgreSQL schema per storage).
create schema epc;
set search_path to epc;

create table settings (name text primary key, value text);
create table branches (code text primary key, name text not null);
create table customers (code text primary key, name text not null, branch_code text not null references branches,
    lang text not null default 'en', default_address text not null);
create table delivery_addresses (customer_code text references customers, code text, description text not null,
    primary key (customer_code, code));
create table alt_accounts (customer_code text references customers, alt_customer_code text references customers,
    primary key (customer_code, alt_customer_code));
create table users (zg_user_guid uuid primary key, customer_code text not null references customers, roles text not null);
create table activation_codes (code text primary key, customer_code text not null references customers,
    roles text not null, used_by uuid);
create table user_prefs (zg_user_guid uuid, name text, value text, primary key (zg_user_guid, name));
create table sessions (session_guid uuid primary key, zg_user_guid uuid not null references users,
    customer_code text not null, initial_customer_code text not null, customer_branch_code text not null,
    current_findoc_id int not null default 0, os_user_name text, os_version text, ip_address text,
    sw_version text, started timestamp not null default now());

-- Session tables answered by session start, customer and account changes (JOBS.md job 2).
create function session_row(sid uuid) returns table ("BranchCode" text, "CustomerCode" text,
    "InitialCustomerCode" text, "CustomerName" text, "BranchName" text, "Lang" text, "SessionGuid" uuid,
    "Roles" text, "BaseMarkupRate" numeric, "CustomerBranchCode" text, "CurrentFinDocId" int)
language sql as $$
    select c.branch_code, s.customer_code, s.initial_customer_code, c.name, b.name, c.lang, s.session_guid,
        u.roles, coalesce((select p.value::numeric from user_prefs p
            where p.zg_user_guid = s.zg_user_guid and p.name = 'BaseMarkupRate'), 0),
        s.customer_branch_code, s.current_findoc_id
    from sessions s join users u using (zg_user_guid) join customers c on c.code = s.customer_code
        join branches b on b.code = c.branch_code
    where s.session_guid = sid
$$;
create function session_prefs(sid uuid) returns table (name text, value text) language sql as $$
    select p.name, p.value from user_prefs p join sessions s using (zg_user_guid) where s.session_guid = sid
    order by p.name
$$;
create function session_addresses(sid uuid) returns table (code text, description text) language sql as $$
    select a.code, a.description from delivery_addresses a join sessions s on s.customer_code = a.customer_code
    where s.session_guid = sid order by a.code
$$;
create function session_alt_accounts(sid uuid) returns table ("AltCustomerCode" text, "Name" text) language sql as $$
    select a.alt_customer_code, c.name from sessions s join users u using (zg_user_guid)
        join alt_accounts a on a.customer_code = u.customer_code join customers c on c.code = a.alt_customer_code
    where s.session_guid = sid order by 1
$$;

-- Starts a session for an activated user and remembers its guid in epc.session for the queries after it.
create procedure session_start(uid uuid, os_user text, os_version text, ip text, sw_version text)
language plpgsql as $$
declare
    sid uuid := gen_random_uuid();
    home text;
begin
    select customer_code into home from users where zg_user_guid = uid;
    if home is null then
        raise exception 'ERR_NOT_ACTIVATED';
    end if;
    insert into sessions (session_guid, zg_user_guid, customer_code, initial_customer_code, customer_branch_code,
        os_user_name, os_version, ip_address, sw_version)
    select sid, uid, home, home, c.default_address, os_user, os_version, ip, sw_version from customers c where c.code = home;
    perform set_config('epc.session', sid::text, false);
end $$;

create procedure activation_consume(uid uuid, activation_code text) language plpgsql as $$
declare
    a activation_codes;
begin
    select * into a from activation_codes where code = upper(activation_code) and used_by is null;
    if a.code is null then
        raise exception 'ERR_INVALID_ACTIVATION_CODE';
    end if;
    update activation_codes set used_by = uid where code = a.code;
    insert into users (zg_user_guid, customer_code, roles) values (uid, a.customer_code, a.roles)
    on conflict (zg_user_guid) do update set customer_code = excluded.customer_code, roles = excluded.roles;
end $$;

-- Switches the session's customer; an account change also makes it the session's own customer.
create procedure session_set_customer(sid uuid, new_code text, is_account boolean) language plpgsql as $$
begin
    if is_account and not exists (select 1 from session_alt_accounts(sid) where "AltCustomerCode" = new_code) then
        raise exception 'ERR_NOT_AN_ALT_ACCOUNT';
    end if;
    update sessions s set customer_code = c.code, customer_branch_code = c.default_address,
        initial_customer_code = case when is_account then c.code else s.initial_customer_code end
    from customers c where c.code = new_code and s.session_guid = sid;
    if not found then
        raise exception 'ERR_UNKNOWN_CUSTOMER';
    end if;
    perform set_config('epc.session', sid::text, false);
end $$;

-- Changes one value of the session row (JOBS.md job 6).
create procedure session_set_value(sid uuid, prop text, val text) language plpgsql as $$
begin
    case prop
        when 'CustomerBranchCode' then
            update sessions s set customer_branch_code = a.code from delivery_addresses a
            where s.session_guid = sid and a.customer_code = s.customer_code and a.code = val;
        when 'CurrentFinDocId' then
            update sessions set current_findoc_id = val::int where session_guid = sid;
        else
            raise exception 'ERR_UNKNOWN_SESSION_VALUE %', prop;
    end case;
    if not found then
        raise exception 'ERR_INVALID_SESSION_VALUE %', val;
    end if;
end $$;

-- Catalogue (JOBS.md section B).
create table items (item_code text primary key, detail_id int unique not null, description text not null,
    brand text not null, net_price numeric(12,2) not null, gross_price numeric(12,2) not null, image_guid uuid,
    tcd_sup_id smallint, tcd_art_nr text);
create table item_details (detail_id int not null references items (detail_id), text text not null);
create table erp_stock (item_code text primary key references items, stock int not null, net_price numeric(12,2) not null);
create table makes (make_id int primary key, name text not null);
create table models (model_id int primary key, make_id int not null references makes, name text not null, period text);
create table model_types (typ_id int primary key, model_id int not null references models, name text not null,
    ccm int, ps int, period text, engines text);
create table model_type_details (typ_id int references model_types, crit_slot_id int, name text, value text);
create table model_bookmarks (zg_user_guid uuid, entry_type text, typ_id int references model_types,
    primary key (zg_user_guid, entry_type, typ_id));
create table tree_nodes (id int primary key, parent_id int not null, name text not null);
create table item_types (item_code text references items, typ_id int references model_types, primary key (item_code, typ_id));
create table item_nodes (item_code text references items, node_id int references tree_nodes, primary key (item_code, node_id));
create table item_specs (item_code text references items, sort_nr int, krit_nr int, spec_line text);
create table item_cross (item_code text references items, competitor text, ref_no text);
create table special_nodes (node_code text, item_code text references items, primary key (node_code, item_code));

-- The items an item query selects: one item by code, the items of a vehicle type (under a tree
-- node, where one is given), or a pattern (item code, or the description and detail texts in full-text mode).
create function found_items(search_mode text, pattern text, code text, typ int, node text)
returns setof items language sql as $$
    select i.* from items i
    where case
        when code is not null then i.item_code = code
        when typ is not null then exists (select 1 from item_types t join item_nodes n using (item_code)
            join tree_nodes tn on tn.id = n.node_id
            where t.item_code = i.item_code and t.typ_id = typ and (node is null or node in (tn.id::text, tn.parent_id::text)))
        when lower(search_mode) = 'fulltext' then i.description ilike '%' || pattern || '%'
            or exists (select 1 from item_details d where d.detail_id = i.detail_id and d.text ilike '%' || pattern || '%')
        else i.item_code ilike pattern || '%'
            or exists (select 1 from item_cross c where c.item_code = i.item_code and c.ref_no ilike pattern || '%')
    end
    order by i.item_code
$$;

-- The assembly tree of a vehicle type: the nodes holding its items, and their parents.
create function type_tree(typ int) returns table (id int, parent_id int, name text, count_items bigint) language sql as $$
    with leaf as (select n.id, n.parent_id, n.name, count(*) as count_items from tree_nodes n
        join item_nodes i on i.node_id = n.id join item_types t using (item_code) where t.typ_id = typ
        group by n.id)
    select * from leaf
    union select p.id, p.parent_id, p.name, 0 from tree_nodes p where p.id in (select parent_id from leaf)
    order by 1
$$;

create function model_type_info(typ int) returns table ("TypId" int, "ShortInfo" text) language sql as $$
    select t.typ_id, mk.name || ' ' || m.name || ' ' || t.name || ' (' || t.period || ')'
    from model_types t join models m using (model_id) join makes mk using (make_id) where t.typ_id = typ
$$;

-- Cart, orders, messages, lookups (JOBS.md section C).
create table customer_prices (customer_code text references customers, item_code text references items,
    net_price numeric(12,2) not null, primary key (customer_code, item_code));
create table cart_lines (zg_user_guid uuid, item_code text references items, qty int not null,
    add_to_order boolean not null, primary key (zg_user_guid, item_code));
create table orders (order_id int generated by default as identity primary key, customer_code text not null references customers,
    zg_user_guid uuid, order_date timestamp not null default now(), comments text not null default '',
    status int not null default 0, variant_code text not null default 'epc');
create table order_lines (order_id int references orders, item_code text references items, qty int not null,
    net_price numeric(12,2) not null);
create table admin_messages (posted timestamp primary key, text text not null);
create table versions (version text primary key, url text not null);
create table lookup_entries (lookup_type text, code text, description text not null, primary key (lookup_type, code));
create table list_panels (name text primary key, active boolean not null, sort int not null);

-- Turns <lines><line ItemCode="..." Qty="..."/></lines> into an order of the session's customer,
-- takes those items out of the cart and answers the new order id.
create function send_order(sid uuid, comments text, xml_lines text) returns int language plpgsql as $$
declare
    s sessions;
    id int;
begin
    select * into s from sessions where session_guid = sid;
    insert into orders (customer_code, zg_user_guid, comments) values (s.customer_code, s.zg_user_guid, comments)
    returning order_id into id;
    insert into order_lines (order_id, item_code, qty, net_price)
    select id, l.code, l.qty, coalesce(p.net_price, i.net_price)
    from (select (xpath('/line/@ItemCode', x))[1]::text as code, (xpath('/line/@Qty', x))[1]::text::int as qty
          from unnest(xpath('/lines/line', xml_lines::xml)) x) l
        join items i on i.item_code = l.code
        left join customer_prices p on p.customer_code = s.customer_code and p.item_code = l.code;
    delete from cart_lines c where c.zg_user_guid = s.zg_user_guid
        and c.item_code in (select item_code from order_lines where order_id = id);
    return id;
end $$;

create function order_headers() returns table ("OrderId" int, "OrderDate" timestamp, "CustomerCode" text,
    "Comments" text, "Status" int, "OrderValue" numeric, "VariantCode" text) language sql as $$
    select o.order_id, o.order_date, o.customer_code, o.comments, o.status,
        (select coalesce(sum(l.qty * l.net_price), 0) from order_lines l where l.order_id = o.order_id), o.variant_code
    from orders o
$$;

create function cart(sid uuid, uid uuid, code text) returns table ("ItemCode" text, "Description" text,
    "QtyInCart" int, "NetPrice" numeric, "OperatorNetPrice" numeric, "AddToOrder" boolean, "LineValue" numeric)
language sql as $$
    select c.item_code, i.description, c.qty, i.net_price, p.net_price, c.add_to_order, 0::numeric
    from cart_lines c join items i using (item_code) left join sessions s on s.session_guid = sid
        left join customer_prices p on p.customer_code = s.customer_code and p.item_code = c.item_code
    where c.zg_user_guid = uid and (code is null or c.item_code = code)
    order by 1
$$;

-- Catalogue web service (JOBS.md section D): articles of the catalogue, linked to items by
-- supplier id and article number, and the generic-article shortcuts of the search tree.
create table tcd_articles (sup_id smallint, art_nr text, generic_article_id int not null, generic_article_descr text not null,
    primary key (sup_id, art_nr));
create table tcd_criteria (sup_id smallint, art_nr text, prop_id int, prop_name text, prop_value text,
    foreign key (sup_id, art_nr) references tcd_articles);
create table tcd_oem_numbers (sup_id smallint, art_nr text, brand_name text, ref_number text,
    foreign key (sup_id, art_nr) references tcd_articles);
create table genart_shortcuts (id text primary key, parent_id text not null, name text not null, sort int not null);

-- The items a catalogue search selects: as found_items, narrowed to generic articles where given.
create function tcd_search(search_mode text, pattern text, code text, typ int, node text, genarts text)
returns setof items language sql as $$
    select i.* from found_items(search_mode, pattern, code, typ, node) i
    where genarts is null or exists (select 1 from tcd_articles a where a.sup_id = i.tcd_sup_id and a.art_nr = i.tcd_art_nr
        and a.generic_article_id = any (string_to_array(genarts, ',')::int[]))
$$;
