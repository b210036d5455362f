/*
 * Each enum numbers the fields of one entity class, and its values index that entity's Fields and
 * its GetValue and SetValue calls. Each member's position must therefore match the order of the
 * entity's _fields array: StoreConfigFieldIndex.SoftwareVersion is 2 and picks the third entry,
 * "SoftwareVersion".
 */
namespace CydeRex.Shared.Dal
{
    /// <summary>The fields of StoreConfigEntity, in the order of its Fields.</summary>
    public enum StoreConfigFieldIndex
    {
        StoreId, StoreName, SoftwareVersion, ItemStatus, ConnectString,
        IbmPosIpAddr, IbmPosFtpUid, IbmPosFtpPwd, IbmPosFtpTlogPath, IbmPosFtpTlogFilespec,
    }

    /// <summary>
    /// Adding a member anywhere but the end shifts every later index, so a change here needs the
    /// same change in the matching _fields array.
    /// </summary>
    public enum ProductFieldIndex
    {
        Upc, BrandId, BrandItemDescription, ProductSize, ProductUom, DepartmentId, ProductType, SectionId,
    }

    public enum ProductTypeFieldIndex { ProductType, ProductTypeDescription, IncludeInSales }

    public enum PosQueueHeaderFieldIndex { HeaderKey, Source, LoginName, ProcessStartTime, ProcessStopTime }

    public enum PosQueueItemFieldIndex { PosQueueItemKey, HeaderKey, Upc, BatchId, ProcessStartTime, ProcessStopTime, ProcessStatus, Successful }

    public enum ProductPriceFieldIndex { PriceType, StoreId, Upc, PriceMethod, DealQty, Price, DealPrice, MultiPriceGroup, AuditSource }

    public enum ProductStoreFieldIndex { Upc, StoreId, PosValid, TaxA, TaxF, FoodStamp, Wic, CouponUpc, AuditSource }

    public enum Register4680FieldIndex { Upc, StoreId, WeightPriceRequired, Discountable, LinkCode, UserData1, UserData2, AuditSource }

    public enum ProductBatchHeaderFieldIndex
    {
        BatchId, Description, StartDate, EndDate, ShowInProcessItemUpdates, AutoApplyOnTime, AutoApplyOnSentTime, AutoApplyOffTime, AutoApplyOffSentTime,
        UnifyDiscTracking, BatchTypeKey,
    }

    public enum ProductBatchDetailFieldIndex { BatchId, Upc }
}
