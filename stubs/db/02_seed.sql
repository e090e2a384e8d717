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
