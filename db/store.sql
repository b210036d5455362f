-- The store catalog: the tables of a store's own database. A store install's app database is its
-- store database, so db/reset.sh loads this into the app catalog too.

-- inventory batches (counts, waste, ...): closed at the store, polled into the warehouse by InvBatchProc
create table Batch (
    BatchId int not null,
    StoreId smallint not null,
    BatchType varchar(20) null,
    ShortDescription varchar(50) null,
    CreateDatetime timestamp(3) not null,
    CreateLoginName varchar(50) null,
    ClosedDatetime timestamp(3) null,
    PolledDatetime timestamp(3) null,
    CertifyDatetime timestamp(3) null,
    CertifyLoginName varchar(50) null,
    Comments varchar(255) null,
    HistoryDatetime timestamp(3) null,
    HistoryLoginName varchar(50) null,
    primary key (BatchId, StoreId)
);

create table BatchItem (
    BatchId int not null,
    StoreId smallint not null,
    RowId uuid not null primary key,
    Upc char(13) null,
    DepartmentId smallint null,
    Qty numeric(9,2) not null,
    RegularUnitPrice numeric(9,2) null,
    RegularUnitCost numeric(11,4) null,
    PromotedUnitPrice numeric(9,2) null,
    PromotedUnitCost numeric(11,4) null,
    ReasonCode varchar(10) null,
    Comments varchar(255) null,
    Deposit numeric(9,2) null,
    foreign key (BatchId, StoreId) references Batch (BatchId, StoreId)
);

-- today's sales so far at the store (StoreTlogProc): record_type T store, G major grouping,
-- D department, S subdepartment, I item
create table realtime_sales_summary (
    store_key int not null,
    record_type char(1) not null,
    record_key varchar(20) not null,
    trans_date timestamp(3) null,
    trans_time timestamp(3) null,
    record_description varchar(50) null,
    parent_record_key varchar(20) null,
    sort_key int null,
    sales_dollar_amount numeric(11,2) null,
    customer_count numeric(9,0) null,
    item_count numeric(11,3) null,
    session_date timestamp(3) null
);
