-- The settings of a default install: a StandAlone store, number 1.
insert into system_property_set (prop_set_name, prop_set_value) values
('CydeRex.Settings.Shared', '<CydeRex.Settings.Shared><StoreNumber>1</StoreNumber></CydeRex.Settings.Shared>'),
('CydeRex.Settings.Licensing', '<CydeRex.Settings.Licensing><StoreType>StandAlone</StoreType></CydeRex.Settings.Licensing>');
