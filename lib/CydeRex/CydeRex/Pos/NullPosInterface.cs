/*
 * Implements IPosInterface with methods that do nothing. Each call that returns a ServiceResult
 * gets a fresh one, which starts successful with no messages, and the item files always count as
 * open.
 */
using CydeRex.Data.AppDb;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Store.Biz;

namespace CydeRex.Pos
{
    /// <summary>A front end that takes everything and keeps nothing (appSetting EnableNullPosInterface=Y).</summary>
    public class NullPosInterface : IPosInterface
    {
        public ServiceResult TestConnection() { return new ServiceResult(); }
        public void ResetConnection() { }
        public void OpenItemFiles() { }
        public bool IsItemFileOpen { get { return true; } }
        public ServiceResult DeleteItem(string upc) { return new ServiceResult(); }
        public ServiceResult UpdateItem(ProductEntity product, PosQueueService queueService, AppDb appDb) { return new ServiceResult(); }
    }
}
