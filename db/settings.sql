-- The settings of a default install: a StandAlone store, number 1.
insert into system_property_set (prop_set_name, prop_set_value) values
('CydeRex.Settings.Shared', '<CydeRex.Settings.Shared><StoreNumber>1</StoreNumber><Dw_TlogPath>/var/tmp/CydeRex/tlogs</Dw_TlogPath><Dw_IbmTlogStandaloneTransactionUpc></Dw_IbmTlogStandaloneTransactionUpc>'
    || '<Dw_TlogStartDate>2000-01-01</Dw_TlogStartDate><Dw_SuppressWarningStringTypes></Dw_SuppressWarningStringTypes>'
    || '<Dw_StoreClose_BeforeMidnightStartTime>20:00:00</Dw_StoreClose_BeforeMidnightStartTime><Dw_StoreClose_BeforeMidnightEndTime>23:59:59</Dw_StoreClose_BeforeMidnightEndTime>'
    || '<Dw_StoreClose_AfterMidnightStartTime>13:00:00</Dw_StoreClose_AfterMidnightStartTime><Dw_StoreClose_AfterMidnightEndTime>15:00:00</Dw_StoreClose_AfterMidnightEndTime>'
    || '<Email_FromAddr>dwtlogproc@cyderex.local</Email_FromAddr><Email_SystemAdministratorEmailAddress>admin@cyderex.local</Email_SystemAdministratorEmailAddress>'
    || '<Email_SmtpServer>127.0.0.1</Email_SmtpServer><Email_SmtpPort>2525</Email_SmtpPort><Email_EnableSSL>false</Email_EnableSSL>'
    || '</CydeRex.Settings.Shared>'),
('CydeRex.Settings.Store', '<CydeRex.Settings.Store><Pos_Ibm_ControllerTlogPath>/ADX_IDT1</Pos_Ibm_ControllerTlogPath>'
    || '<ReportProc_PollingInterval>60000</ReportProc_PollingInterval><ReportProc_Port>8008</ReportProc_Port><ReportProc_MaxRunMinutes>60</ReportProc_MaxRunMinutes></CydeRex.Settings.Store>'),
('WELVANIX.Framework.Settings.ErrorHandlingSettings', '<WELVANIX.Framework.Settings.ErrorHandlingSettings><ErrorReportsPath>/var/tmp/CydeRex/errorreports</ErrorReportsPath></WELVANIX.Framework.Settings.ErrorHandlingSettings>'),
('CydeRex.Settings.Licensing', '<CydeRex.Settings.Licensing><StoreType>StandAlone</StoreType></CydeRex.Settings.Licensing>');

-- the install's own store
insert into StoreConfig values (1, 'Store 1', 'SS', '0', 'Data Source=127.0.0.1,1433;Initial Catalog=CydeRex;User ID=cyderex;Password=cyderex',
    '127.0.0.1', 'controller1', 'controller1', '/ADX_IDT1', '*.TLG');

-- product types; deposits, misc and coupons are no sales
insert into ProductType values ('0', 'Normal', 1), ('1', 'Deposit', 0), ('2', 'Weighed', 1), ('3', 'Deposit Return', 0),
    ('4', 'Misc', 0), ('5', 'Misc Return', 0), ('6', 'Service', 0), ('7', 'Store Coupon', 0);
insert into ProductStatus values ('1', 'Active'), ('2', 'Seasonal'), ('3', 'Discontinued'), ('4', 'Pre-Sell');
