namespace CydeRex.Biz
{
    /// <summary>A screen that ItemSearchForm hands the chosen item's UPC to.</summary>
    public interface IItemSearch
    {
        void SetUpc(string upc);
    }
}
