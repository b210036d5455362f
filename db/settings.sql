-- The settings of a default install: a StandAlone store, number 1.
insert into system_property_set (prop_set_name, prop_set_value) values
('CydeRex.Settings.Shared', '<CydeRex.Settings.Shared><StoreNumber>1</StoreNumber></CydeRex.Settings.Shared>'),
('CydeRex.Settings.Licensing', '<CydeRex.Settings.Licensing><StoreType>StandAlone</StoreType></CydeRex.Settings.Licensing>');

-- the install's own store
insert into StoreConfig (StoreId, StoreName, SoftwareVersion, ItemStatus, ConnectString) values
(1, 'Store 1', 'SS', '0', 'Data Source=127.0.0.1,1433;Initial Catalog=CydeRex;User ID=cyderex;Password=cyderex');
