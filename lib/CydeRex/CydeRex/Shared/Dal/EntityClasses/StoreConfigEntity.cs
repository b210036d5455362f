/*
 * Maps a StoreConfig row onto typed properties. It holds the store's id and name, its
 * SoftwareVersion and ItemStatus, a ConnectString, and the address, FTP login and transaction-log
 * path and filespec of its POS controller. StoreService lists these rows without the one whose
 * SoftwareVersion is 'HQ', and fetches a single row by StoreId through the short constructor.
 * Every property goes through its StoreConfigFieldIndex slot of the shared static _fields array.
 */
using SD.LLBLGen.Pro.ORMSupportClasses;

namespace CydeRex.Shared.Dal.EntityClasses
{
    /// <summary>A row of StoreConfig: a store of the chain, its database and its POS controller.</summary>
    public class StoreConfigEntity : EntityBase2
    {
        /// <summary>
        /// StoreId alone is marked true and is a short, so store ids range from -32768 to 32767;
        /// SoftwareVersion, at slot 2, is the field StoreService filters on.
        /// </summary>
        static readonly EntityField2[] _fields =
        {
            new EntityField2("StoreId", typeof(short), true),
            new EntityField2("StoreName", typeof(string)),
            new EntityField2("SoftwareVersion", typeof(string)),
            new EntityField2("ItemStatus", typeof(string)),
            new EntityField2("ConnectString", typeof(string)),
            new EntityField2("IbmPosIpAddr", typeof(string)),
            new EntityField2("IbmPosFtpUid", typeof(string)),
            new EntityField2("IbmPosFtpPwd", typeof(string)),
            new EntityField2("IbmPosFtpTlogPath", typeof(string)),
            new EntityField2("IbmPosFtpTlogFilespec", typeof(string)),
        };

        public StoreConfigEntity() : base("StoreConfig", _fields)
        {
        }

        /// <summary>
        /// Sets only StoreId; StoreService.GetById hands the result to FetchEntity, which fills the
        /// rest from the matching row.
        /// </summary>
        public StoreConfigEntity(short storeId) : this()
        {
            StoreId = storeId;
        }

        public short StoreId { get { return GetValue<short>((int)StoreConfigFieldIndex.StoreId); } set { SetValue((int)StoreConfigFieldIndex.StoreId, value); } }
        public string StoreName { get { return GetValue<string>((int)StoreConfigFieldIndex.StoreName); } set { SetValue((int)StoreConfigFieldIndex.StoreName, value); } }
        public string SoftwareVersion { get { return GetValue<string>((int)StoreConfigFieldIndex.SoftwareVersion); } set { SetValue((int)StoreConfigFieldIndex.SoftwareVersion, value); } }
        public string ItemStatus { get { return GetValue<string>((int)StoreConfigFieldIndex.ItemStatus); } set { SetValue((int)StoreConfigFieldIndex.ItemStatus, value); } }
        /// <summary>
        /// A per-store value held in the row, separate from the connection profile that Utils and
        /// DataAccessAdapter read.
        /// </summary>
        public string ConnectString { get { return GetValue<string>((int)StoreConfigFieldIndex.ConnectString); } set { SetValue((int)StoreConfigFieldIndex.ConnectString, value); } }
        public string IbmPosIpAddr { get { return GetValue<string>((int)StoreConfigFieldIndex.IbmPosIpAddr); } set { SetValue((int)StoreConfigFieldIndex.IbmPosIpAddr, value); } }
        public string IbmPosFtpUid { get { return GetValue<string>((int)StoreConfigFieldIndex.IbmPosFtpUid); } set { SetValue((int)StoreConfigFieldIndex.IbmPosFtpUid, value); } }
        public string IbmPosFtpPwd { get { return GetValue<string>((int)StoreConfigFieldIndex.IbmPosFtpPwd); } set { SetValue((int)StoreConfigFieldIndex.IbmPosFtpPwd, value); } }
        public string IbmPosFtpTlogPath { get { return GetValue<string>((int)StoreConfigFieldIndex.IbmPosFtpTlogPath); } set { SetValue((int)StoreConfigFieldIndex.IbmPosFtpTlogPath, value); } }
        public string IbmPosFtpTlogFilespec { get { return GetValue<string>((int)StoreConfigFieldIndex.IbmPosFtpTlogFilespec); } set { SetValue((int)StoreConfigFieldIndex.IbmPosFtpTlogFilespec, value); } }
    }
}
