/*
 * Keeps an in-memory copy of the controller's item file and writes it back whole after each
 * change. OpenItemFiles downloads the file into _items, keyed by each line's first 13 characters.
 * DeleteItem and UpdateItem load the file on first use, edit the copy and upload every line when
 * something changed. The RcoFileManager is created on first use and is dropped by ResetConnection
 * or a failed TestConnection, so the next use builds a new one. ResetConnection also makes the
 * next edit reload the file.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using CydeRex.Data.AppDb;
using CydeRex.Pos.Ibm.Rco;
using CydeRex.Shared.Dal.EntityClasses;
using CydeRex.Store.Biz;

namespace CydeRex.Pos.Ibm
{
    /// <summary>
    /// The item records of the store's IBM 4680/4690 controller, kept in its item file
    /// /ADX_IDT1/EAMITEMR.DAT, which it reads and writes through the RCO layer.
    ///
    /// The record of an item, one line each, fields separated by ':':
    ///   UPC (13 digits) : description (18 characters) : price method : deal quantity :
    ///   price (cents) : deal price (cents) : multi-price group : discountable (0/1) : link code :
    ///   user data 1 (promotion code) : user data 2 (deposit link) : weight required (0/1) :
    ///   tax A (0/1) : tax F (0/1) : food stamp (0/1) : WIC (0/1) : coupon UPC
    /// The price is the store's current ("C") price, else its normal ("N") price.
    /// </summary>
    public class Ibm4680PosInterface : IPosInterface
    {
        const string ItemFile = "/ADX_IDT1/EAMITEMR.DAT";
        /// <summary>
        /// Labels for the record's fields in record order; UpdateItem uses them to name the fields
        /// that changed.
        /// </summary>
        static readonly string[] FieldNames =
        {
            "upc", "description", "price method", "deal qty", "price", "deal price", "mp group", "discountable", "link code",
            "user data 1", "user data 2", "weight required", "tax A", "tax F", "food stamp", "WIC", "coupon",
        };
        RcoFileManager _rco;
        /// <summary>
        /// Maps the UPC (a line's first 13 characters) to the whole line. It is sorted, so the file
        /// is written back in UPC order.
        /// </summary>
        readonly SortedDictionary<string, string> _items = new SortedDictionary<string, string>();

        /// <summary>
        /// The constructor reads the store's controller settings and throws RcoException when the
        /// store has no StoreConfig row.
        /// </summary>
        RcoFileManager Rco { get { return _rco ?? (_rco = new RcoFileManager()); } }

        public bool IsItemFileOpen { get; private set; }

        public ServiceResult TestConnection()
        {
            try
            {
                // Listing the root serves as the probe. Any exception, including one from building
                // the manager, becomes a failed result.
                Rco.Dir("/", "*");
                return new ServiceResult();
            }
            catch (Exception ex)
            {
                // Dropping the manager makes the next use build it again.
                _rco = null;
                return new ServiceResult { Successful = false, Exception = ex };
            }
        }

        public void ResetConnection()
        {
            _rco = null;
            IsItemFileOpen = false;
        }

        public void OpenItemFiles()
        {
            // GetTempFileName creates an empty file, which is deleted once it has been read.
            string local = Path.GetTempFileName();
            _items.Clear();
            // Lines of 13 characters or fewer are skipped, and a later line with the same first 13
            // characters replaces an earlier one. When the copy returns false, _items stays empty,
            // yet the file still counts as open.
            if (Rco.CopyPosFileToIsp(ItemFile, local))
                foreach (var line in File.ReadAllLines(local, Encoding.ASCII).Where(l => l.Length > 13))
                    _items[line.Substring(0, 13)] = line;
            File.Delete(local);
            IsItemFileOpen = true;
        }

        void WriteItemFile()
        {
            string local = Path.GetTempFileName();
            // Every held line is written in UPC order, and the upload replaces the controller's
            // file.
            File.WriteAllLines(local, _items.Values, Encoding.ASCII);
            Rco.CopyIspFileToPos(local, ItemFile);
            File.Delete(local);
        }

        public ServiceResult DeleteItem(string upc)
        {
            if (!IsItemFileOpen) OpenItemFiles();
            var result = new ServiceResult();
            // The key must be the 13-character UPC that starts the line; any other form finds
            // nothing and leaves the file unwritten.
            if (_items.Remove(upc))
            {
                WriteItemFile();
                result.Messages.Add("deleted from the item file");
            }
            else
                result.Messages.Add("not in the item file");
            return result;
        }

        public ServiceResult UpdateItem(ProductEntity product, PosQueueService queueService, AppDb appDb)
        {
            if (!IsItemFileOpen) OpenItemFiles();
            var result = new ServiceResult();
            // Only this store's rows count: a "C" price wins over an "N" price, and the first
            // matching row of each kind is taken.
            short store = Settings.Shared.StoreNumber;
            var price = product.ProductPrice.FirstOrDefault(p => p.StoreId == store && p.PriceType == "C")
                ?? product.ProductPrice.FirstOrDefault(p => p.StoreId == store && p.PriceType == "N");
            var register = product.Register4680.FirstOrDefault(r => r.StoreId == store);
            var ps = product.ProductStore.FirstOrDefault(s => s.StoreId == store);
            // A new product, or one lacking any of the three rows, is refused before the file is
            // touched.
            if (product.IsNew || price == null || register == null || ps == null)
            {
                result.Successful = false;
                result.Messages.Add(string.Format("{0} has no price, register or store record", product.Upc));
                return result;
            }
            Func<bool, string> flag = b => b ? "1" : "0";
            // Prices become whole cents, e.g. 1.99 → "199". Math.Round rounds a midpoint to even,
            // so 0.125 → "12".
            Func<decimal, string> cents = d => ((long)Math.Round(d * 100)).ToString(CultureInfo.InvariantCulture);
            // Colons in the description become spaces so they can't split the record, and the text
            // is padded or cut to exactly 18 characters, e.g. "Milk" plus 14 spaces.
            var fields = new[]
            {
                product.Upc, (product.BrandItemDescription ?? "").Replace(':', ' ').PadRight(18).Substring(0, 18), price.PriceMethod,
                price.DealQty.ToString(), cents(price.Price), cents(price.DealPrice), price.MultiPriceGroup.ToString(), flag(register.Discountable),
                register.LinkCode.ToString(), register.UserData1.ToString(), register.UserData2.ToString(), flag(register.WeightPriceRequired),
                flag(ps.TaxA), flag(ps.TaxF), flag(ps.FoodStamp), flag(ps.Wic), ps.CouponUpc ?? "",
            };
            // old stays null when the UPC is not in the file yet.
            string record = string.Join(":", fields), old;
            if (!_items.TryGetValue(product.Upc, out old))
                result.Messages.Add("added to the item file");
            else
            {
                var before = old.Split(':');
                // The loop starts at 1 because the UPC is the key. Comparison stops at the shorter
                // record, so fields added or missing at the end are not reported. A message reads
                // e.g. "price 199>189".
                for (int i = 1; i < fields.Length && i < before.Length; i++)
                    if (before[i] != fields[i]) result.Messages.Add(string.Format("{0} {1}>{2}", FieldNames[i], before[i].Trim(), fields[i].Trim()));
            }
            // A record equal to the stored line causes no upload; a new item always differs, since
            // old is null.
            if (record != old)
            {
                _items[product.Upc] = record;
                WriteItemFile();
            }
            // An unchanged item returns with no messages.
            return result;
        }
    }
}
