/*
 * Exports a pipe-delimited price file and ad file for each store from the application and
 * data-warehouse SQL databases, keeps an archive copy of each, and uploads them through WinSCP.
 * Main checks the mutex, the store type and the FTP settings, and stores both connection strings
 * in static fields. DoWork then opens one connection, resolves the store ids and passes them to
 * Export. For each store, Export runs ExportPrice and ExportAd, then CopyToArchive and Upload. The
 * two export queries get their database names through QuoteName and their movement window from
 * GetMovementDays. Upload records any failed transfer in a shared flag, which DoWork turns into
 * the process exit code.
 */
using CTS.Data;
using Dapper;
using NLog;
using CydeRex.Biz.Poco;
using CydeRex.Settings;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CydeRex
{
    class Program
    {
        private readonly static Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Filled by Main from the default connection before DoWork runs; later code reads only
        /// InitialCatalog, to name the application database inside the queries.
        /// </summary>
        private static SqlConnectionStringBuilder _appDb = null;
        /// <summary>
        /// Same as _appDb but built from the "Dw" connection; the queries run on the application
        /// connection and reach this database by database-qualified names.
        /// </summary>
        private static SqlConnectionStringBuilder _dwDb = null;
        /// <summary>
        /// Set by Upload on any failed transfer and never cleared, so one failure for any store
        /// makes DoWork return -1 while the remaining stores still export.
        /// </summary>
        private static bool _uploadFailed = false;

        /// <summary>
        /// Returns 0 on success, and -1 when the mutex is not acquired, the store type is DW, a
        /// required setting is missing, an exception escapes, or any upload failed.
        /// </summary>
        static int Main(string[] args)
        {
            using (var app = new ConsoleApp(args))
            {
                try
                {
                    if (!app.AcquireMutex())
                        return -1;

                    if (Licensing.StoreType == StoreType.DW)
                    {
                        _log.Info("ExportFreshop only works for InstallType 'SS' or 'HQ'");
                        return -1;
                    }

                    string configFile = app.Assembly.ManifestModule.Name + ".config";

                    // The FTP settings are validated before any export so that a missing one fails
                    // the run before files are written; SshHostKeyFingerprint is not checked here.
                    if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["FtpHost"]))
                        throw new ArgumentException("'FtpHost' not set in " + configFile);
                    if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["FtpUser"]))
                        throw new ArgumentException("'FtpUser' not set in " + configFile);
                    if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["FtpPass"]))
                        throw new ArgumentException("'FtpPass' not set in " + configFile);

                    _appDb = new SqlConnectionStringBuilder { PersistSecurityInfo = true };
                    // The connection string is loaded into a builder so its InitialCatalog can be
                    // read later when the queries are built.
                    _appDb.ConnectionString = DataController.ConnectionProfile.Connections[DataController.DefaultConnection.Name].ConnectString;

                    _dwDb = new SqlConnectionStringBuilder { PersistSecurityInfo = true };
                    _dwDb.ConnectionString = DataController.ConnectionProfile.Connections["Dw"].ConnectString;

                    return DoWork();
                }
                catch (Exception ex)
                {
                    // Any exception from the export ends here: a query error, file I/O, an archive
                    // copy or a failed WinSCP Open. Stores not yet processed are then skipped.
                    app.HandleException(ex);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Copies an exported file into ArchiveDir/yyyy/MM-MMM, creating each folder level as
        /// needed. In March the month folder is 03-Mar, with the abbreviation taken from the
        /// current culture.
        /// </summary>
        private static void CopyToArchive(string file)
        {
            var dir = ConfigurationManager.AppSettings["ArchiveDir"];

            // ensure dir exists
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                _log.Debug("  created {0}", dir);
            }

            // return /archive/yyyy                     (2016)
            var today = DateTime.Today;
            var yearInfo = string.Format("{0:0000}", today.Year);
            dir = Path.Combine(dir, yearInfo);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                _log.Debug("  created {0}", dir);
            }

            // return /archive/yyyy/mm-mmm              (2016/01-Jan)
            var monthInfo = string.Format("{0:MM}-{0:MMM}", today);
            dir = Path.Combine(dir, monthInfo);

            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                _log.Debug("  created {0}", dir);
            }

            // return /archive/yyyy/mm-mmm/FILENAME
            var fi = new FileInfo(file);
            var newFile = Path.Combine(dir, fi.Name);
            // File.Copy is called without overwrite, so it throws if the archive already holds a
            // file of that name; the timestamp in each name normally keeps names distinct.
            File.Copy(fi.FullName, newFile);

            _log.Debug("  copied {0} -> {1}", fi.FullName, newFile);
        }

        /// <summary>
        /// One connection serves the store lookup and every export query for all stores; it is
        /// disposed before the exit code is read from _uploadFailed.
        /// </summary>
        private static int DoWork()
        {
            using (var conn = new SqlConnection(_appDb.ConnectionString))
            {
                conn.Open();
                var storeIds = GetStoreIds(conn);

                Export(storeIds, conn);
            }

            return _uploadFailed ? -1 : 0;
        }

        /// <summary>
        /// Ensures ExportDir exists, then handles the stores one at a time in list order. The
        /// timestamp is taken once, so every file from one run shares the same suffix. Each store's
        /// files are written and archived before they are uploaded, because a successful upload
        /// removes the local copy.
        /// </summary>
        private static void Export(List<int> storeIds, SqlConnection cn)
        {
            var dir = ConfigurationManager.AppSettings["ExportDir"];

            // create output dir
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
                _log.Debug("created {0}", dir);
            }

            // determine filename suffix
            var timestamp = string.Format("{0:yyyy-MM-dd_HHmmss}", DateTime.Now);

            int count = 0;

            // export files
            foreach (var storeId in storeIds)
            {
                // count is 1-based for the progress message, so the third of twelve stores logs
                // "(3/12)".
                count++;
                _log.Debug("Processing store {0} ({1}/{2})", storeId, count, storeIds.Count);

                // Freshop_Price_000801_2017-02-13_113314.txt
                string pricePath = GetOutputFilePath(dir, "Freshop_Price", timestamp, storeId);
                ExportPrice(storeId, pricePath, cn);

                // Freshop_Ad_000801_2017-02-13_113314.txt
                string adPath = GetOutputFilePath(dir, "Freshop_Ad", timestamp, storeId);
                ExportAd(storeId, adPath, cn);

                // copy files to archive dir (YYYY/MM-MMM/FILENAME)
                CopyToArchive(pricePath);
                CopyToArchive(adPath);

                // upload to ftp
                Upload(pricePath, adPath);
            }
        }

        private static void ExportPrice(int storeId, string path, SqlConnection cn)
        {
            _log.Debug("  exporting {0}", path);

            // Brand names are cut at the first '/', so "Acme/Fresh" becomes "Acme", and '|' in
            // descriptions becomes a space so it cannot split a field. Deposit amounts come from
            // type 1 products whose UPC is at most 9999: their last four digits, as a number, are
            // matched to the register item's UserData2. That product's normal price at this store
            // becomes DepositAmt, or 0.00 when nothing matches.
            var sql = @"declare @days int = @movementDays
declare @today DATE = getdate()
declare @minDateKey int = {{dwdb}}.dbo.fn_DateToDateKey(dateadd(dd, @days, @today))

;with cteMovement as (
	select
		dsf.store_key
		,p.Upc
		,sum(dsf.sales_quantity) as tot_sales_quantity
	from
		{{dwdb}}..daily_sales_fact dsf
	inner join {{dwdb}}..product_dim p on
		p.product_key = dsf.product_key
	where
		dsf.trans_date_key >= @minDateKey
	group by
		dsf.store_key
		,p.upc
)
,cteSeasonalGroups as (
	select
		Upc
		,COUNT(t.TagId) as ActiveSeasonalGroupCount
	from 
		{{appdb}}..ProductTag pt 
	inner join {{appdb}}..Tag t on
		t.TagId = pt.TagId
		and t.IsActive = 1
	where
		t.TagGroup = @seasonalGroupType
	group by
		pt.Upc
)
,cteBrand as (
	        select
                BrandId
				,case
					when charindex('/', BrandName) = 0 then BrandName
					else left(BrandName, charindex('/', BrandName) - 1) 
				end as BrandName
        from
                {{appdb}}..Brand b
)
,cteDeposit as (
	select 
		cast(right(p.upc,4) as smallint) as UserData2
		,ppdep.Price as DepositAmt
	from
		Product p
	inner join ProductPrice ppdep on
		p.upc = ppdep.UPC
		and ppdep.PriceType = 'N'
		and ppdep.StoreId = {{storeId}}
	where
		p.ProductType = '1'
		and cast(p.Upc as bigint) <= 9999
)
select
	sc.StoreId
	,p.Upc
	,b.BrandName
	,RTRIM(LTRIM(REPLACE(p.BrandItemDescription, '|', ' '))) as ItemDescr
	,p.ProductSize as SizeMsr
	,p.ProductUom as UomCd
	,case when ps.TaxA = 1 then 1 else 0 end as TaxAFlg
	,case when ps.FoodStamp = 1 then 1 else 0 end as FoodStampFlg
	,case when reg.WeightPriceRequired = 1 then 1 else 0 end as ScaleItemFlg

	-- base price
	,CAST(ppn.Price AS DECIMAL(18,2)) as BasePriceAmt
	,ppn.DealQty as BasePriceMult

	-- movement
	,ISNULL(cteMovement.tot_sales_quantity, 0) as Movement

	-- deposit
	,ISNULL(cteDeposit.DepositAmt, 0.00) as DepositAmt

	-- departments
	,p.DepartmentId as DeptId
	,d.DepartmentName
	,md.MajorDepartmentId
	,md.MajorDepartmentName

	-- Wic,WicCvv
	,case when ps.Wic = 1 then 1 else 0 end as Wic
	,case when ps.WicCvv = 1 then 1 else 0 end as WicCvv

from
	{{appdb}}..Product p
cross join 
	{{appdb}}..StoreConfig sc
inner join cteBrand b on
	b.BrandId = p.BrandId
inner join {{appdb}}..ProductPrice ppn ON
	ppn.StoreId = sc.StoreId
	and ppn.Upc = p.Upc
	and ppn.PriceType = 'N'
	and ppn.PriceMethod in ('A', 'B')
inner join {{appdb}}..ProductStore ps on
	ps.Upc = p.Upc
	and ps.StoreId = sc.StoreId
	and ps.POSValid = 1
	and ps.TaxF = 1
inner join {{appdb}}..Register4680 reg on
	reg.StoreID = sc.StoreId
	and reg.UPC = p.Upc
inner join {{appdb}}..Department d on
	d.DepartmentId = p.DepartmentId
inner join {{appdb}}..MajorDepartment md on
	md.MajorDepartmentId = d.MajorDepartmentId
inner join cteMovement on
	cteMovement.store_key = sc.StoreId
	and cteMovement.upc = p.Upc
left outer join cteSeasonalGroups on
	cteSeasonalGroups.UPC = p.Upc
left outer join cteDeposit on
	cteDeposit.UserData2 = reg.UserData2
where
	(p.ProductStatus <> '2' OR (p.ProductStatus = '2' AND cteSeasonalGroups.ActiveSeasonalGroupCount > 0))
	and (p.ProductStatus <> '3' OR (p.ProductStatus = '3' AND 'N' = @excludeDisco))
	and cteMovement.tot_sales_quantity > 0
	and sc.StoreId = {{storeId}}
";

            // replace placeholders in query with actual values
            sql = sql.Replace("{{appdb}}", QuoteName(_appDb.InitialCatalog));
            // Database names go through QuoteName and the store id is written into the text as a
            // plain integer; the remaining values are bound as Dapper parameters.
            sql = sql.Replace("{{dwdb}}", QuoteName(_dwDb.InitialCatalog));
            sql = sql.Replace("{{storeId}}", string.Format("{0:g0}", storeId));
            // An unset ExcludeDiscontinued becomes an empty string, which is not N, so
            // discontinued items are then left out.
            var seasonalGroupType = ConfigurationManager.AppSettings["SeasonalGroupType"];
            var excludeDiscontinued = ConfigurationManager.AppSettings["ExcludeDiscontinued"];
            var parameters = new
            {
                movementDays = GetMovementDays(),
                seasonalGroupType = seasonalGroupType ?? "",
                excludeDisco = excludeDiscontinued ?? ""
            };

            int lineCount = 0;

            using (var file = File.CreateText(path))
            {
                // commandTimeout 0 removes the time limit for this query; each result row comes
                // back as a Dapper dynamic row.
                var results = cn.Query(sql, parameters, commandTimeout: 0);

                foreach (var row in results)
                {
                    var i = 0;

                    // Columns are read by position, not by name, so the Write calls below must
                    // keep the SELECT list's order; adding or reordering a column shifts every
                    // later field. A null value formats as an empty field.
                    var dict = row as IDictionary<string, object>;

                    // StoreId
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // Upc
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // BrandName
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // ItemDescr
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // SizeMsr
                    file.Write(string.Format("{0:f3}|", dict.ElementAt(i++).Value));

                    // UomCd
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // TaxAFlg
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // FoodStampFlg
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // ScaleItemFlg
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // BasePriceAmt
                    file.Write(string.Format("{0:f2}|", dict.ElementAt(i++).Value));

                    // BasePriceMult
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // Movement
                    file.Write(string.Format("{0:f2}|", dict.ElementAt(i++).Value));

                    // DepositAmt
                    file.Write(string.Format("{0:f2}|", dict.ElementAt(i++).Value));

                    // DeptId
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // DepartmentName
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // MajorDepartmentId
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // MajorDepartmentName
                    file.Write(string.Format("{0:f2}|", dict.ElementAt(i++).Value));

                    // Wic
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // WicCvv
                    file.Write(string.Format("{0:f0}", dict.ElementAt(i++).Value));

                    // Nineteen fields are written, each followed by '|' except the last, and then
                    // the line is ended here.
                    file.WriteLine("");
                    lineCount++;
                }
            }

            _log.Debug("  {0:n0} lines written", lineCount);
        }

        /// <summary>
        /// Writes one line per item in a batch that is active today for this store, ordered by
        /// batch and then UPC. It applies the same movement, seasonal and discontinued filters as
        /// the price export. When the item's CouponUPC has a normal price at the store, PriceAmt is
        /// the special price minus that price, so 3.99 with a 0.50 coupon gives 3.49. Coupons are
        /// accepted only with price method A (or none) and a deal quantity ending in 1.
        /// </summary>
        private static void ExportAd(int storeId, string path, SqlConnection cn)
        {
            _log.Debug("  exporting {0}", path);

            // MixMatchCode is nine spaces when the batch multi-price group is null or 0, and '|'
            // in descriptions becomes '~'. SQL converts the start and end dates to yyyy-MM-dd
            // text.
            var sql = @"declare @days int = @movementDays
declare @today DATE = getdate()
declare @minDateKey int = {{dwdb}}.dbo.fn_DateToDateKey(dateadd(dd, @days, @today))

;with cteMovement as (
	select
		dsf.store_key
		,p.Upc
		,sum(dsf.sales_quantity) as tot_sales_quantity
	from
		{{dwdb}}..daily_sales_fact dsf
	inner join {{dwdb}}..product_dim p on
		p.product_key = dsf.product_key
	where
		dsf.trans_date_key >= @minDateKey
	group by
		dsf.store_key
		,p.upc
)
,cteSeasonalGroups as (
	select
		Upc
		,COUNT(t.TagId) as ActiveCount
	from 
		{{appdb}}..ProductTag pt 
	inner join {{appdb}}..Tag t on
		t.TagId = pt.TagId
		and t.IsActive = 1
	where
		t.TagGroup = @seasonalGroupType
	group by
		pt.Upc
)
SELECT
	pbs.StoreId
	, pbh.BatchId
	, REPLACE(pbh.Description, '|', '~') AS Description
	, LEFT(CONVERT(VARCHAR(100), pbh.StartDate, 120), 10) AS StartDate
	, LEFT(CONVERT(VARCHAR(100), pbh.EndDate, 120), 10) AS EndDate
	, pbd.UPC
	, pbd.BatchDealQty AS PriceMult
	, CASE
		WHEN ppcoup.Price IS NOT NULL THEN pbd.BatchSpecialPrice - ppcoup.Price
		ELSE pbd.BatchSpecialPrice
	END AS PriceAmt
	,CASE
		WHEN ISNULL(pbd.BatchMultiPriceGroup,0) = 0 THEN '         '
		ELSE CAST(pbd.BatchMultiPriceGroup AS VARCHAR(10))
	END AS MixMatchCode
	,'[' + GroupName + ']' + TypeName AS BatchType
FROM
	{{appdb}}..ProductBatchDetail pbd
INNER JOIN {{appdb}}..Product p ON
	p.Upc = pbd.UPC
INNER JOIN {{appdb}}..ProductBatchHeader pbh ON
	pbh.BatchId = pbd.BatchId
	AND pbh.EndDate IS NOT NULL
INNER JOIN {{appdb}}..ProductBatchType pbt ON
	pbt.ProductBatchTypeId = pbh.ProductBatchTypeId
INNER JOIN {{appdb}}..ProductBatchStore pbs ON
	pbs.BatchId = pbh.BatchId
	AND pbs.StoreId = {{store_id}}
inner join {{appdb}}..ProductStore ps on
	ps.Upc = p.upc
	and ps.StoreId = {{store_id}}
	and ps.PosValid = 1
	and ps.TaxF = 1
left outer join {{appdb}}..ProductPrice ppcoup ON
	ppcoup.UPC = pbd.CouponUPC
	AND ppcoup.StoreId = {{store_id}}
	AND ppcoup.PriceType = 'N'
left outer join cteSeasonalGroups on
	cteSeasonalGroups.UPC = p.Upc
inner join cteMovement on
	cteMovement.store_key = pbs.StoreId
	and cteMovement.upc = pbd.Upc
where
	pbh.StartDate <= CAST(GETDATE() AS DATE)
	and pbh.EndDate >= CAST(GETDATE() AS DATE)
	and pbd.BatchPriceMethod IN ('A', 'B')
	and (ppcoup.PriceMethod IS NULL OR ppcoup.PriceMethod IN ('A'))
	and (ppcoup.DealQty IS NULL OR RIGHT(CAST(ppcoup.DealQty AS VARCHAR(2)),1) = '1')
	and (p.ProductStatus <> '2' OR (p.ProductStatus = '2' AND cteSeasonalGroups.ActiveCount > 0))
	and (p.ProductStatus <> '3' OR (p.ProductStatus = '3' AND 'N' = @excludeDisco))
	and cteMovement.tot_sales_quantity > 0
order by
	pbh.BatchId
	,pbd.Upc";

            // replace placeholders in query with actual values
            sql = sql.Replace("{{appdb}}", QuoteName(_appDb.InitialCatalog));
            sql = sql.Replace("{{dwdb}}", QuoteName(_dwDb.InitialCatalog));
            // This query uses the {{store_id}} placeholder; the store filter sits on the batch
            // store, store product and coupon price joins.
            sql = sql.Replace("{{store_id}}", string.Format("{0:g0}", storeId));
            var seasonalGroupType = ConfigurationManager.AppSettings["SeasonalGroupType"];
            var excludeDiscontinued = ConfigurationManager.AppSettings["ExcludeDiscontinued"];
            var parameters = new
            {
                movementDays = GetMovementDays(),
                seasonalGroupType = seasonalGroupType ?? "",
                excludeDisco = excludeDiscontinued ?? ""
            };

            using (var file = File.CreateText(path))
            {
                var results = cn.Query(sql, parameters, commandTimeout: 0);

                var lineCount = 0;

                foreach (var row in results)
                {
                    // Fields are read by position as in ExportPrice. The dates already arrive as
                    // strings, so the yyyy-MM-dd specifiers below have no effect and the SQL text
                    // is written unchanged.
                    var dict = row as IDictionary<string, object>;
                    int i = 0;

                    // StoreId
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // BatchId
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // Description
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // StartDate
                    file.Write(string.Format("{0:yyyy-MM-dd}|", dict.ElementAt(i++).Value));

                    // EndDate
                    file.Write(string.Format("{0:yyyy-MM-dd}|", dict.ElementAt(i++).Value));

                    // Upc
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // PriceMult
                    file.Write(string.Format("{0:f0}|", dict.ElementAt(i++).Value));

                    // PriceAmt
                    file.Write(string.Format("{0:f2}|", dict.ElementAt(i++).Value));

                    // MixMatchCode
                    file.Write(string.Format("{0}|", dict.ElementAt(i++).Value));

                    // BatchType
                    file.WriteLine(string.Format("{0}", dict.ElementAt(i++).Value));

                    // The last field is written with WriteLine, so each line holds ten fields.
                    lineCount++;
                }

                _log.Debug("  {0:n0} lines written", lineCount);
            }
        }

        /// <summary>
        /// Wraps a database name in brackets and doubles any ']', so "my]db" becomes "[my]]db]"; a
        /// null or empty name is returned unchanged.
        /// </summary>
        private static string QuoteName(string name)
        {
            if (string.IsNullOrEmpty(name))
                return name;

            return "[" + name.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// The store id is zero-padded to six digits, so store 12 gives name_000012_timestamp.txt;
        /// ids above 999999 keep all their digits.
        /// </summary>
        private static string GetOutputFilePath(string dir, string name, string timestamp, int storeId)
        {
            var file = string.Format("{0}_{1:000000}_{2}.txt", name, storeId, timestamp);
            return Path.Combine(dir, file);
        }

        private static string GetMovementDays()
        {
            var days = "-365";

            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["MovementDays"]))
                days = "-" + ConfigurationManager.AppSettings["MovementDays"];

            days = days.Replace("--", "-");

            return days;
        }

        private static ProcessStartInfo GetStartInfo()
        {
            return new ProcessStartInfo
            {
                FileName = "bcp.exe",
                RedirectStandardError = false,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = false
            };
        }

        /// <summary>
        /// Uses the comma-separated Stores setting when present and skips blank entries, so "801,
        /// 802,,803" yields 801, 802, 803. Duplicates are kept, and a non-numeric entry makes
        /// Convert.ToInt32 throw. Without the setting it reads every StoreConfig row whose
        /// SoftwareVersion is not HQ, ordered by StoreId.
        /// </summary>
        private static List<int> GetStoreIds(SqlConnection cn)
        {
            var list = new List<int>();

            // did user provide store id's in the config
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["Stores"]))
            {
                // use those for export
                var values = ConfigurationManager.AppSettings["Stores"].Split(',');

                foreach (var value in values)
                {
                    if (string.IsNullOrWhiteSpace(value))
                        continue;

                    list.Add(Convert.ToInt32(value));
                }
            }
            else
            {
                // otherwise get all store id's from the db
                var stores = cn.Query<StoreConfigPoco>("SELECT * FROM StoreConfig WHERE SoftwareVersion<>'HQ' ORDER BY StoreId").ToList();

                foreach (var store in stores)
                    list.Add(store.StoreId);
            }

            return list;
        }

        /// <summary>
        /// Opens a new WinSCP session for each store and puts both files into the session's
        /// starting remote directory under their own names. The third PutFiles argument removes the
        /// local file after a successful transfer, leaving only the archive copy. A failed price
        /// upload still lets the ad file be tried; each failure is logged with its messages and
        /// sets _uploadFailed instead of throwing.
        /// </summary>
        private static void Upload(string priceFilePath, string adFilePath)
        {
            var priceFile = new FileInfo(priceFilePath);
            var adFile = new FileInfo(adFilePath);

            // create ftp session
            var sessionOptions = new WinSCP.SessionOptions
            {
                HostName = ConfigurationManager.AppSettings["FtpHost"],
                UserName = ConfigurationManager.AppSettings["FtpUser"],
                Password = ConfigurationManager.AppSettings["FtpPass"],
                SshHostKeyFingerprint = ConfigurationManager.AppSettings["SshHostKeyFingerprint"]
            };

            using (var session = new WinSCP.Session())
            {
                // Open throws when the connection or login fails; the exception reaches Main and
                // stops the remaining stores.
                session.Open(sessionOptions);

                // price file
                _log.Debug("uploading {0}", priceFilePath);
                var result = session.PutFiles(priceFilePath, priceFile.Name, true, null);
                _log.Debug("results: {0}", result.IsSuccess);

                if (result.IsSuccess)
                {
                    _log.Debug("upload successful");
                }
                else
                {
                    _log.Error("error uploading {0}", priceFilePath);
                    _uploadFailed = true;
                    for (int i = 0; i < result.Failures.Count; i++)
                        _log.Error("{0}", result.Failures[i].Message);
                }

                // ad file
                _log.Debug("uploading {0}", adFilePath);
                result = session.PutFiles(adFilePath, adFile.Name, true, null);

                if (result.IsSuccess)
                {
                    _log.Debug("upload successful");
                }
                else
                {
                    _log.Error("error uploading {0}", adFilePath);
                    _uploadFailed = true;
                    for (int i = 0; i < result.Failures.Count; i++)
                        _log.Error("{0}", result.Failures[i].Message);
                }
            }
        }
    }
}
