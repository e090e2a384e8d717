-- Stand-in app server database: seed data. psql variable :base is the server's own URL.
set search_path to epc;

insert into settings (name, value) values
    ('tcdws_url', :'base' || 'tcdws'),
    ('tcdws_legacy_url', :'base' || 'tcdlegacy'),
    ('tcdws_variant', 'default'),
    ('tcdws_app_name', 'epc'),
    ('tcdws_active', 'false'),
    ('tcdws_thumbnail_url_path', :'base' || 'images/thumbs/'),
    ('tcdws_image_url_path', :'base' || 'images/'),
    ('tcdws_use_genart_shortcuts', 'true'),
    ('epcws_thumbnail_url_path', :'base' || 'images/thumbs/'),
    ('epcws_image_url_path', :'base' || 'images/'),
    ('VisiblePriceCols', 'NetPrice|GrossPrice'),
    ('BaseFont', 'Arial, 9pt'),
    ('GetImage_Url', :'base' || 'images/{0}.jpg'),
    ('OrderHistory_MasterDescrFormat', 'Order {[OrderId]} of {[OrderDate]:d}: {[Comments]}'),
    ('OrderHistory_Detail_ReadOnlyColumns', 'ItemCode|Qty'),
    ('GetItems.NextCommands', 'ErpItemData');

insert into branches (code, name) values ('B01', 'North Branch'), ('B02', 'South Branch');
insert into customers (code, name, branch_code, lang, default_address) values
    ('C100', 'Alpha Motors', 'B01', 'en', 'A1'),
    ('C200', 'Alpha Motors Service', 'B01', 'en', 'S1'),
    ('C300', 'Beta Parts', 'B02', 'de', 'M1');
insert into delivery_addresses (customer_code, code, description) values
    ('C100', 'A1', 'Alpha Motors, Main Street 1'),
    ('C100', 'A2', 'Alpha Motors, Depot 7'),
    ('C200', 'S1', 'Alpha Service, Ring Road 3'),
    ('C300', 'M1', 'Beta Parts, Hauptstrasse 9');
insert into alt_accounts (customer_code, alt_customer_code) values ('C100', 'C100'), ('C100', 'C200');
-- The code the server's administrator issues to the first user (entered as EPC1-FIRST-2026).
insert into activation_codes (code, customer_code, roles) values ('EPC1FIRST2026', 'C100', 'user|admin');

insert into items (item_code, detail_id, description, brand, net_price, gross_price, image_guid, tcd_sup_id, tcd_art_nr) values
    ('BP-100', 1, 'Brake pad set, front', 'Stopwell', 38.50, 45.82, '7d3f0c2e-0000-4000-8000-000000000001', 101, 'SW-100'),
    ('BD-200', 2, 'Brake disc, front', 'Stopwell', 52.00, 61.88, '7d3f0c2e-0000-4000-8000-000000000002', 101, 'SW-200'),
    ('OF-300', 3, 'Oil filter', 'Purex', 7.90, 9.40, null, 202, 'PX-300'),
    ('AF-400', 4, 'Air filter', 'Purex', 12.40, 14.76, null, 202, 'PX+400'),
    ('SP-500', 5, 'Spark plug', 'Ignis', 4.20, 5.00, null, null, null);
insert into item_details (detail_id, text) values
    (1, 'Position: Front axle'), (1, 'Thickness: 17 mm'), (2, 'Position: Front axle'), (2, 'Diameter: 280 mm'),
    (3, 'Thread: M20x1.5'), (4, 'Length: 240 mm'), (5, 'Thread: M14x1.25');
insert into erp_stock (item_code, stock, net_price) values
    ('BP-100', 14, 36.90), ('BD-200', 0, 52.00), ('OF-300', 120, 7.50), ('AF-400', 8, 12.40);
insert into makes (make_id, name) values (1, 'Volta'), (2, 'Kestrel'), (3, 'Norda');
insert into models (model_id, make_id, name, period) values
    (10, 1, 'Aria', '2015-2021'), (11, 1, 'Bora', '2018-'), (20, 2, 'Swift', '2012-2019'), (30, 3, 'Fjord', '2020-');
insert into model_types (typ_id, model_id, name, ccm, ps, period, engines) values
    (1001, 10, '1.4 TSI', 1395, 125, '2015-2021', 'CZCA'), (1002, 10, '2.0 TDI', 1968, 150, '2015-2021', 'CRLB'),
    (1101, 11, '1.5 eHybrid', 1498, 204, '2018-', 'DGEA'), (2001, 20, '1.6 i', 1598, 110, '2012-2019', 'K16'),
    (3001, 30, 'Electric', null, 231, '2020-', 'EM1');
insert into model_type_details (typ_id, crit_slot_id, name, value) values
    (1001, 1, 'Fuel', 'Petrol'), (1001, 1, 'Body', 'Hatchback'), (1001, 2, 'Brakes front', 'Disc 280 mm'),
    (1002, 1, 'Fuel', 'Diesel'), (2001, 1, 'Fuel', 'Petrol');
insert into tree_nodes (id, parent_id, name) values
    (1, 0, 'Brakes'), (11, 1, 'Brake pads'), (12, 1, 'Brake discs'), (2, 0, 'Filters'), (21, 2, 'Oil filters'), (22, 2, 'Air filters');
insert into item_types (item_code, typ_id) values
    ('BP-100', 1001), ('BP-100', 1002), ('BD-200', 1001), ('OF-300', 1001), ('OF-300', 2001), ('AF-400', 2001);
insert into item_nodes (item_code, node_id) values ('BP-100', 11), ('BD-200', 12), ('OF-300', 21), ('AF-400', 22);
insert into item_specs (item_code, sort_nr, krit_nr, spec_line) values
    ('BP-100', 1, 289, 'Width: 155 mm'), ('BP-100', 2, 209, 'Thickness: 17 mm'), ('OF-300', 1, 42, 'Height: 85 mm');
insert into item_cross (item_code, competitor, ref_no) values
    ('BP-100', 'Brakeco', 'BC-4411'), ('BP-100', 'Volta OE', '5Q0698151'), ('OF-300', 'Filtra', 'FI-300X'), ('AF-400', 'Filtra', 'FA+400');
insert into special_nodes (node_code, item_code) values ('WINTER', 'AF-400'), ('WINTER', 'SP-500');

insert into customer_prices (customer_code, item_code, net_price) values ('C100', 'BP-100', 35.00);
insert into orders (order_id, customer_code, order_date, comments, status, variant_code) values
    (1, 'C100', '2026-11-02 10:15', 'Workshop stock', 1, 'epc'),
    (2, 'C100', '2026-12-01 08:30', 'Urgent brakes', 0, 'web'),
    (3, 'C300', '2026-12-05 14:00', 'Filters for fleet', 0, 'web');
select setval(pg_get_serial_sequence('orders', 'order_id'), 3);
insert into order_lines (order_id, item_code, qty, net_price) values
    (1, 'OF-300', 10, 7.50), (1, 'AF-400', 4, 12.40), (2, 'BP-100', 2, 35.00), (3, 'OF-300', 20, 7.90);
insert into admin_messages (posted, text) values
    ('2026-11-01', 'Welcome to the parts catalogue.'), ('2026-12-01', 'Closed on 24 and 25 December.');
insert into versions (version, url) values ('20260510.001', ''), ('20261201.001', :'base' || 'downloads/epc-20261201.001.zip');
insert into lookup_entries (lookup_type, code, description) values
    ('DeliveryMethod', 'PICKUP', 'Pick-up at branch'), ('DeliveryMethod', 'TOUR', 'Delivery tour'),
    ('DeliveryMethod', 'EXPRESS', 'Express courier'), ('OrderStatus', '0', 'Pending'), ('OrderStatus', '1', 'Done');
insert into list_panels (name, active, sort) values ('Specs', true, 2), ('Stock', true, 1), ('Offers', false, 3);

insert into tcd_articles (sup_id, art_nr, generic_article_id, generic_article_descr) values
    (101, 'SW-100', 402, 'Brake Pad Set, disc brake'), (101, 'SW-200', 82, 'Brake Disc'),
    (202, 'PX-300', 7, 'Oil Filter'), (202, 'PX+400', 8, 'Air Filter');
insert into tcd_criteria (sup_id, art_nr, prop_id, prop_name, prop_value) values
    (101, 'SW-100', 289, 'Width', '155 mm'), (101, 'SW-100', 209, 'Thickness', '17 mm'),
    (101, 'SW-200', 200, 'Diameter', '280 mm'), (202, 'PX-300', 42, 'Height', '85 mm');
insert into tcd_oem_numbers (sup_id, art_nr, brand_name, ref_number) values
    (101, 'SW-100', 'VOLTA', '5Q0698151A'), (101, 'SW-100', 'KESTREL', 'K-55810'), (202, 'PX-300', 'VOLTA', '03C115561H');
insert into genart_shortcuts (id, parent_id, name, sort) values
    ('g:402,82', '0', 'Brake pads and discs', 1), ('g:7,8', '0', 'Filters (oil and air)', 2);

-- Storage "epc_remote": what the generic calls to the remote storage reach.
create schema epc_remote;
create table epc_remote.user_prefs (zg_user_guid uuid, name text, value text, primary key (zg_user_guid, name));
create table epc_remote.admin_messages (posted timestamp primary key, text text not null);
insert into epc_remote.admin_messages (posted, text) values ('2026-12-10', 'Remote stock system in maintenance on Sunday.');
