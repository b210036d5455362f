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
