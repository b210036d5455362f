using CydeRex.Data.AppDb;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Store.Biz;

namespace CydeRex.Pos
{
    /// <summary>
    /// The store's POS front end: its item records. Failing to reach it is thrown as
    /// Pos.Ibm.Rco.RcoException, except by TestConnection and ResetConnection, which never throw.
    /// </summary>
    public interface IPosInterface
    {
        ServiceResult TestConnection();
        void ResetConnection();
        void OpenItemFiles();
        bool IsItemFileOpen { get; }
        ServiceResult DeleteItem(string upc);
        /// <summary>Writes the product's record (its current price, register and store data); Messages say what changed.</summary>
        ServiceResult UpdateItem(ProductEntity product, PosQueueService queueService, AppDb appDb);
    }
}
