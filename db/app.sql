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

-- product data. Department is the subdepartment level, MajorDepartment the department level.
create table MajorDepartment (
    MajorDepartmentId smallint primary key,
    MajorDepartmentName varchar(50) not null,
    MajorGrouping varchar(20) not null default ''
);

create table Department (
    DepartmentId smallint primary key,
    DepartmentName varchar(50) not null,
    MajorDepartmentId smallint not null references MajorDepartment,
    DepartmentKeyUpcCode char(13) null
);

create table Brand (
    BrandId int primary key,
    BrandName varchar(50) not null
);

create table ProductStatus (
    ProductStatus char(1) primary key,
    ProductStatusDescription varchar(30) not null
);

create table ProductType (
    ProductType char(1) primary key,
    ProductTypeDescription varchar(30) not null,
    IncludeInSales tsql.bit not null default 1
);

-- the category tree, five levels; a product's SectionId is a level-5 node
create table CategoryClass (
    CategoryClassId int primary key,
    ParentId int null references CategoryClass,
    Description varchar(50) not null
);

create view categoryclass_view as
select c5.CategoryClassId as cc5_id, c1.Description as cc1_desc, c2.Description as cc2_desc,
       c3.Description as cc3_desc, c4.Description as cc4_desc, c5.Description as cc5_desc
from CategoryClass c5
join CategoryClass c4 on c4.CategoryClassId = c5.ParentId
join CategoryClass c3 on c3.CategoryClassId = c4.ParentId
join CategoryClass c2 on c2.CategoryClassId = c3.ParentId
join CategoryClass c1 on c1.CategoryClassId = c2.ParentId;

create table Product (
    Upc char(13) primary key,
    BrandId int null references Brand,
    BrandItemDescription varchar(60) null,
    ProductSize numeric(9,3) null,
    ProductUom varchar(10) null,
    DepartmentId smallint null references Department,
    ProductStatus char(1) not null default '1',
    ProductType char(1) not null default '0',
    SectionId int null
);

-- prices of a product at a store: PriceType 'N' normal, 'C' the current register price
create table ProductPrice (
    Upc char(13) not null,
    StoreId smallint not null,
    PriceType char(1) not null,
    PriceMethod char(1) not null default 'A',
    DealQty smallint not null default 1,
    Price numeric(9,2) not null,
    DealPrice numeric(9,2) null,
    MultiPriceGroup tsql.tinyint null,
    AuditSource varchar(50) null,
    primary key (Upc, StoreId, PriceType)
);

create table ProductStore (
    Upc char(13) not null,
    StoreId smallint not null,
    PosValid tsql.bit not null default 1,
    TaxA tsql.bit not null default 0,
    TaxF tsql.bit not null default 0,
    FoodStamp tsql.bit not null default 0,
    Wic tsql.bit not null default 0,
    WicCvv tsql.bit not null default 0,
    CouponUpc char(13) null,
    AuditSource varchar(50) null,
    primary key (Upc, StoreId)
);

-- the item record of the store's IBM 4680/4690 POS controller
create table Register4680 (
    Upc char(13) not null,
    StoreId smallint not null,
    WeightPriceRequired tsql.bit not null default 0,
    Discountable tsql.bit not null default 1,
    LinkCode int null,
    UserData1 smallint null,
    UserData2 smallint null,
    AuditSource varchar(50) null,
    primary key (Upc, StoreId)
);

create table Supplier (
    SupplierId int primary key,
    SupplierName varchar(50) not null,
    SupplierAddress1 varchar(50) null,
    SupplierAddress2 varchar(50) null,
    SupplierCity varchar(30) null,
    SupplierState char(2) null,
    SupplierZip varchar(10) null,
    SupplierPhone varchar(20) null,
    SupplierFax varchar(20) null,
    SupplierModem varchar(20) null,
    SupplierContact varchar(50) null,
    OrderSendProgram varchar(50) null,
    SupplierPhone2 varchar(20) null,
    SupplierPhone3 varchar(20) null,
    IsActive tsql.bit not null default 1,
    IsHighRisk tsql.bit not null default 0,
    IsTotalsOnly tsql.bit not null default 0,
    IsAutoReconcile tsql.bit not null default 0,
    IsApExport tsql.bit not null default 0,
    IsDsd tsql.bit not null default 0,
    Notes varchar(255) null,
    TotalsOnlyMarkupAmount numeric(9,4) null,
    IsAuthorizedForReceiving tsql.bit not null default 1,
    IsAuthorizedForOrdering tsql.bit not null default 1,
    InvoiceToleranceValue numeric(9,2) null,
    InvoiceTolerancePercent numeric(5,2) null,
    InvoiceToleranceType char(1) null,
    DunsId varchar(20) null,
    SupplierShortName varchar(20) null,
    AllowAdjustCostDuringReceiving tsql.bit not null default 0,
    AllowAdjustCostDuringReconciliation tsql.bit not null default 0
);

alter table SupplierProduct add column PackSize smallint not null default 1,
    add column CaseCost numeric(11,4) null;

-- alternate codes of a product
create table ProductXref (
    Upc char(13) not null,
    XrefUpc char(13) not null,
    primary key (Upc, XrefUpc)
);

create table ProductBatchType (
    ProductBatchTypeId smallint primary key,
    GroupName varchar(20) not null,
    TypeName varchar(30) not null
);

-- price batches (promotions, price changes) and the stores they run at
create table ProductBatchHeader (
    BatchId int primary key,
    StoreId smallint null,
    ProductBatchTypeId smallint null references ProductBatchType,
    StartDate timestamp(3) null,
    EndDate timestamp(3) null,
    Description varchar(60) null,
    Sent tsql.bit not null default 0,
    DateSent timestamp(3) null,
    ShowInProcessItemUpdates tsql.bit not null default 1,
    IsReadOnly tsql.bit not null default 0,
    DateSentToRCP timestamp(3) null,
    ReleasedTime timestamp(3) null,
    CreateTime timestamp(3) not null default tsql.getdate(),
    LastChangeTime timestamp(3) null,
    AutoApplyOnTime timestamp(3) null,
    AutoApplyOnSentTime timestamp(3) null,
    AutoApplyOffTime timestamp(3) null,
    AutoApplyOffSentTime timestamp(3) null,
    -- a batch that controls its items' discountable flag at the registers
    UnifyDiscTracking tsql.bit null,
    BatchTypeKey int null
);

create table ProductBatchDetail (
    BatchId int not null references ProductBatchHeader,
    Upc char(13) not null,
    BatchPriceMethod char(1) not null default 'A',
    BatchDealQty smallint not null default 1,
    BatchSpecialPrice numeric(9,2) not null,
    BatchMultiPriceGroup int null,
    CouponUPC char(13) null,
    BatchPromoCode smallint null,
    SentTime timestamp(3) null,
    primary key (BatchId, Upc)
);

create table ProductBatchStore (
    BatchId int not null references ProductBatchHeader,
    StoreId smallint not null,
    primary key (BatchId, StoreId)
);

-- supplier allowances (deals): a cost reduction per unit over a date range
create table AllowanceBatchHeader (
    AllowanceBatchId int primary key,
    SupplierId int not null,
    StartDate timestamp(3) not null,
    EndDate timestamp(3) not null,
    Description varchar(60) null
);

create table AllowanceBatchDetail (
    AllowanceBatchId int not null references AllowanceBatchHeader,
    Upc char(13) not null,
    AllowanceAmount numeric(9,4) not null,
    primary key (AllowanceBatchId, Upc)
);

create table BatchDescriptionMaster (
    BatchDescriptionId int primary key,
    Description varchar(60) not null
);

create table CostAdjustmentTypeMaster (
    CostAdjustmentTypeId smallint primary key,
    Description varchar(50) not null
);

create table DefaultMarkup (
    DepartmentId smallint primary key,
    MarkupPercent numeric(7,4) not null
);

create table MultistoreSupplier (
    SupplierId int not null,
    StoreId smallint not null,
    primary key (SupplierId, StoreId)
);

create table ProductCostAdjustment (
    Upc char(13) not null,
    StoreId smallint not null,
    CostAdjustmentTypeId smallint not null,
    Amount numeric(11,4) not null,
    StartDate timestamp(3) null,
    EndDate timestamp(3) null
);

create table ProductMarkup (
    Upc char(13) not null,
    StoreId smallint not null,
    MarkupPercent numeric(7,4) not null,
    primary key (Upc, StoreId)
);

create table ProductSign (
    Upc char(13) not null,
    StoreId smallint not null,
    SignType varchar(10) not null,
    SignText varchar(100) null
);

-- ExportRosie (006): a store's items and current prices, exported by bcp
create function Rosie_Item(StoreId int) returns table (Upc char(13), BrandName varchar, Description varchar, ProductSize numeric,
    ProductUom varchar, DepartmentId smallint, DepartmentName varchar, MajorDepartmentId smallint, PosValid smallint)
language sql as $$
    select p.Upc, b.BrandName, p.BrandItemDescription, p.ProductSize, p.ProductUom, p.DepartmentId, d.DepartmentName,
        d.MajorDepartmentId, ps.PosValid
    from Product p
    join ProductStore ps on ps.Upc = p.Upc and ps.StoreId = Rosie_Item.StoreId
    left join Brand b on b.BrandId = p.BrandId
    left join Department d on d.DepartmentId = p.DepartmentId
    order by p.Upc
$$;

-- the price at the register: the current ('C') price, else the normal one
create function Rosie_Price(StoreId int) returns table (Upc char(13), PriceMethod char(1), DealQty smallint, Price numeric,
    DealPrice numeric, NormalPrice numeric)
language sql as $$
    select n.Upc, coalesce(c.PriceMethod, n.PriceMethod), coalesce(c.DealQty, n.DealQty), coalesce(c.Price, n.Price),
        coalesce(c.DealPrice, n.DealPrice), n.Price
    from ProductPrice n
    left join ProductPrice c on c.Upc = n.Upc and c.StoreId = n.StoreId and c.PriceType = 'C'
    where n.StoreId = Rosie_Price.StoreId and n.PriceType = 'N'
    order by n.Upc
$$;

-- tags of products, in groups (e.g. SEASONAL)
create table Tag (
    TagId int primary key,
    TagName varchar(50) not null,
    TagGroup varchar(20) not null,
    IsActive tsql.bit not null default 1
);

create table ProductTag (
    Upc char(13) not null,
    TagId int not null references Tag,
    primary key (Upc, TagId)
);

-- items whose discountable flag a running batch turned off at a store (PosUpdate)
create table ProductBatchDetailStore (
    BatchId int not null,
    StoreId smallint not null,
    Upc char(13) not null,
    EnableDiscountableAtBatchEnd tsql.bit not null,
    primary key (BatchId, StoreId, Upc)
);

-- the queue of item changes for the store's POS controller (PosUpdate sends them)
create table PosQueueHeader (
    HeaderKey int generated by default as identity primary key,
    CreateTime timestamp(3) not null default tsql.getdate(),
    Source varchar(50) null,
    LoginName varchar(50) null,
    Workstation varchar(50) null,
    Application varchar(50) null,
    ProcessStartTime timestamp(3) null,
    ProcessStopTime timestamp(3) null
);

create table PosQueueItem (
    PosQueueItemKey int generated by default as identity primary key,
    HeaderKey int not null references PosQueueHeader,
    Upc char(13) not null,
    BatchId int null,
    ProcessStartTime timestamp(3) null,
    ProcessStopTime timestamp(3) null,
    ProcessStatus varchar(255) null,
    Successful tsql.bit null
);

-- what the POS monitor shows, newest last
create table pos_monitor_message (
    row_id int generated by default as identity primary key,
    message_time timestamp(3) not null,
    message_text varchar(500) not null,
    fore_color varchar(30) not null,
    back_color varchar(30) not null,
    is_error tsql.bit not null,
    signal_refresh tsql.bit not null
);

create table Audit (
    AuditId int generated by default as identity primary key,
    AuditTime timestamp(3) not null,
    AuditType varchar(20) not null,
    AuditAction varchar(50) null,
    Key1 varchar(50) null,
    RowDescr varchar(500) null,
    AppUser varchar(50) null,
    ColName varchar(50) null,
    NewVal varchar(100) null,
    OldVal varchar(100) null,
    HostName varchar(50) null,
    ApplicationName varchar(100) null,
    StoreId int null
);

-- The price the registers should have (PosUpdate): the running batch of the store with the lowest
-- unit price, when it is below the normal price; else the normal price (batchid NULL); no row
-- when the product has neither.
create function FindLowestPriceByUpc(upc char(13), storeId smallint) returns table (batchid int, batch_price_method char(1),
    batch_price numeric, batch_multiple smallint, batch_deal_price numeric, batch_multi_price_group smallint, batch_promo_code smallint,
    coupon_upc char(13), scan_price numeric)
language sql as $$
    with normal as (
        select p.Price / greatest(p.DealQty, 1) as unit_price from ProductPrice p
        where p.Upc = FindLowestPriceByUpc.upc and p.StoreId = FindLowestPriceByUpc.storeId and p.PriceType = 'N'
    ), batch as (
        select d.BatchId, d.BatchPriceMethod, d.BatchSpecialPrice, d.BatchDealQty, d.BatchMultiPriceGroup, d.BatchPromoCode, d.CouponUPC,
            round(d.BatchSpecialPrice / greatest(d.BatchDealQty, 1), 2) as unit_price
        from ProductBatchDetail d
        join ProductBatchHeader h on h.BatchId = d.BatchId
        join ProductBatchStore s on s.BatchId = d.BatchId and s.StoreId = FindLowestPriceByUpc.storeId
        where d.Upc = FindLowestPriceByUpc.upc and h.StartDate::date <= current_date and h.EndDate::date >= current_date
        order by 8, 1 limit 1
    )
    select b.BatchId, b.BatchPriceMethod, b.BatchSpecialPrice, b.BatchDealQty, null::numeric, coalesce(b.BatchMultiPriceGroup, 0)::smallint,
        coalesce(b.BatchPromoCode, 0), b.CouponUPC, b.unit_price
    from batch b where not exists (select 1 from normal n where n.unit_price <= b.unit_price)
    union all
    select null, null, null, null, null, null, null, null, null
    from normal where not exists (select 1 from batch b where b.unit_price < normal.unit_price)
$$;

-- deliveries received from suppliers
create table ReceiveHeader (
    ReceiveId int generated by default as identity primary key,
    StoreId smallint not null,
    SupplierId int not null,
    InvoiceNumber varchar(30) null,
    ReceiveDate timestamp(3) not null
);

create table ReceiveDetail (
    ReceiveId int not null references ReceiveHeader,
    LineNumber int not null,
    Upc char(13) not null,
    Quantity numeric(9,2) not null,
    UnitCost numeric(11,4) not null,
    primary key (ReceiveId, LineNumber)
);

-- reports to print (ReportProc); report_type ReceivingReport takes a ReceiveId as args
create table report_queue (
    row_id int generated by default as identity primary key,
    report_type varchar(50) not null,
    printer_name varchar(100) not null,
    number_of_copies int not null default 1,
    args varchar(255) null,
    queue_time timestamp(3) not null default tsql.getdate(),
    start_print_time timestamp(3) null,
    end_print_time timestamp(3) null
);

-- exception reports of the web application
create table exception_report (
    report_id int generated by default as identity primary key,
    report_time timestamp(3) not null,
    machine_name varchar(50) null,
    application varchar(100) null,
    exception_type varchar(200) null,
    message text null,
    context text null,
    details text null
);

-- supplier orders of the store's handhelds (Ordering): OrderStatus 4 open (in progress), 7 closed
-- (ready to transmit), 14 sent, with the supplier's confirmation number ConfNmbr
create table OrdHeader (
    OrdId int generated by default as identity primary key,
    SupplierId int not null references Supplier,
    DelivDt timestamp(3) not null,
    PoNmbr varchar(20) null,
    AbsFlg char(1) not null default 'N',
    CustomMixFlg char(1) not null default 'N',
    OrderStatus smallint not null default 4,
    ConfNmbr varchar(30) null,
    CreateTime timestamp(3) not null default tsql.getdate(),
    SentTime timestamp(3) null
);

-- an order's lines: OrderCd the supplier's order code (SupplierProduct.SupplierSku), LineType
-- ONFILE, or XREF when found by an alternate UPC; for a code not on file (NOF) the code entered.
-- ProductCost is the case cost when ordered.
create table OrdDetail (
    OrdId int not null references OrdHeader,
    OrderCd varchar(20) not null,
    Upc char(13) null,
    OrderQty int not null,
    LineType varchar(6) not null,
    ProductCost numeric(11,4) not null default 0,
    primary key (OrdId, OrderCd)
);

-- a supplier's order quantity limits on the handhelds (null: none)
create table SupplierOrderParams (
    SupplierId int primary key references Supplier,
    MinOrdQty int null,
    MaxOrdQty int null,
    WarnOrdQty int null
);

-- the shipping facility and type of a supplier's product
alter table SupplierProduct add column Fac varchar(10) null, add column ShipType varchar(10) null;

-- options of the handheld programs, by name
create table system_option (
    option_name varchar(100) primary key,
    option_value varchar(500) null
);

-- shelf labels requested from the handhelds
create table LabelRequest (
    LabelRequestId int generated by default as identity primary key,
    StoreId smallint not null,
    Upc char(13) not null,
    UserId varchar(50) null,
    RequestTime timestamp(3) not null
);
