namespace CydeRex.Shared.Dal
{
    /// <summary>The fields of StoreConfigEntity, in the order of its Fields.</summary>
    public enum StoreConfigFieldIndex
    {
        StoreId, StoreName, SoftwareVersion, ItemStatus, ConnectString,
        IbmPosIpAddr, IbmPosFtpUid, IbmPosFtpPwd, IbmPosFtpTlogPath, IbmPosFtpTlogFilespec,
    }

    public enum ProductFieldIndex
    {
        Upc, BrandId, BrandItemDescription, ProductSize, ProductUom, DepartmentId, ProductStatus, ProductType, SectionId,
    }

    public enum ProductTypeFieldIndex { ProductType, ProductTypeDescription, IncludeInSales }
}
