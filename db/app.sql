-- The app catalog (CydeRex): the store or headquarters application database.

-- settings classes, serialized (WELVANIX.Common.Serialization.XmlDeserializer)
create table system_property_set (
    prop_set_name varchar(200) primary key,
    prop_set_value text not null
);

create table SupplierProduct (
    SupplierId int not null,
    SupplierSku varchar(20) not null,
    Upc char(13) null,
    SMI char(1) not null default 'N',
    primary key (SupplierId, SupplierSku)
);

-- the stores of the chain; SoftwareVersion 'HQ' marks the headquarters row, ItemStatus '1' an
-- offline store
create table StoreConfig (
    StoreId smallint primary key,
    StoreName varchar(50) null,
    SoftwareVersion varchar(10) null,
    ItemStatus char(1) null,
    ConnectString varchar(500) null,
    IbmPosIpAddr varchar(50) null,
    IbmPosFtpUid varchar(50) null,
    IbmPosFtpPwd varchar(50) null,
    IbmPosFtpTlogPath varchar(255) null,
    IbmPosFtpTlogFilespec varchar(50) null
);
