/*
 * Exports store, department, item, price and promotion lists from the application database and
 * daily sales totals from the warehouse database as pipe-delimited text files, zips them and
 * uploads the archive by FTP or SFTP. Main chooses the day range and stores it in the static
 * _minDate, _maxDate and _historyMode fields, which the sales-total exporters read.
 * SetupConnections must run before Export or IsDataAvail, because it fills both connection
 * builders. Export writes the .txt files, Zip packs and deletes them, and Upload sends the zip and
 * then an empty complete.txt marker. Any exception ends the run with exit code -1.
 */
using Dapper;
using NLog;
using Rebex.IO;
using Rebex.IO.Compression;
using CydeRex;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using WinSCP;

namespace CytaVio
{
    class Program
    {
        static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every field is followed by this delimiter, including the last one, so each line ends in
        /// "|". Text columns have '|' replaced by '~' in SQL so that a value cannot split a field.
        /// </summary>
        internal const string FIELD_DELIM = "|";
        /// <summary>
        /// Both builders stay null until SetupConnections fills them. Export and IsDataAvail read
        /// their ConnectionString, so they must not run before it.
        /// </summary>
        static SqlConnectionStringBuilder _appCb = null;
        static SqlConnectionStringBuilder _dwCb = null;

        /// <summary>
        /// Only set by -history, and read only to compute _minDate and for logging.
        /// </summary>
        static int _historyDays = 0;
        /// <summary>
        /// _minDate and _maxDate form an inclusive day range that the total exporters walk one day
        /// at a time. Promotions and the master-data files ignore it.
        /// </summary>
        static DateTime _minDate;
        static DateTime _maxDate;
        /// <summary>
        /// True for -history and -date. It skips both the already-exported-today check and the
        /// IsDataAvail readiness check.
        /// </summary>
        static bool _historyMode = false;

        static int Main(string[] args)
        {
            // The using block disposes app on every return path, including the early returns
            // inside the try.
            using (ConsoleApp app = new ConsoleApp(args))
            {
                try
                {
                    // A false result ends the run with -1 before any directory, database or upload
                    // work.
                    if (!app.AcquireMutex())
                        return -1;

                    // The run is refused when the licensing store type is Store. The message names
                    // the other install types that may run it.
                    if (CydeRex.Settings.Licensing.StoreType == StoreType.Store)
                    {
                        _log.Info("This application only work for InstallType 'HQ' or 'SS'");
                        return -1;
                    }

                    // The keys looked up below are the option names from the usage text without
                    // the leading dash.
                    var p = new CommandLineParser(args);

                    if (p.Params.ContainsKey("?"))
                    {
                        Console.WriteLine($"USAGE: CytaVio [-history nnn] [-date yyyy-MM-dd]");
                        return 0;
                    }

                    // ExportDir holds both the text files of the current run and every zip kept
                    // from earlier runs. AlreadyExportedToday inspects the zips here.
                    string exportLoc = ConfigurationManager.AppSettings["ExportDir"];
                    if (!Directory.Exists(exportLoc))
                    {
                        Directory.CreateDirectory(exportLoc);
                        _log.Debug($"created {exportLoc}");
                    }

                    var di = new DirectoryInfo(exportLoc);

                    // Example: with -history 3 on a Thursday, _minDate is Monday and _maxDate is
                    // Wednesday, so three days are exported. With -history 0, _minDate is today,
                    // which is later than _maxDate. The total files are then created but stay
                    // empty. A non-numeric value makes Convert.ToInt32 throw, which Main turns
                    // into -1.
                    if (p.Params.ContainsKey("history"))
                    {
                        _log.Warn("-history mode specified");
                        _historyMode = true;
                        _historyDays = Convert.ToInt32(p.Params["history"]);
                        _minDate = DateTime.Today.AddDays(_historyDays * -1);
                        _maxDate = DateTime.Today.AddDays(-1);
                        _log.Warn($"exporting last {_historyDays} days of history, cutoff date is {_minDate:ddd yyyy-MM-dd}");
                    }
                    else if (p.Params.ContainsKey("date"))
                    {
                        _log.Warn($"-date mode specified with value {p.Params["date"]}");
                        // DateTime.Parse uses the current culture. An unparseable value throws and
                        // ends the run with -1. A single day is exported, and neither the zip
                        // check nor the readiness check applies.
                        _minDate = DateTime.Parse(p.Params["date"]);
                        _maxDate = _minDate;
                        _historyMode = true;
                        _log.Warn($"exporting specific date: {_minDate:ddd yyyy-MM-dd}");
                    }
                    else
                    {
                        // The default mode exports only yesterday. It is the only mode that stops
                        // when a zip already exists from today, so repeated scheduled runs after a
                        // success exit 0 without touching the databases.
                        _minDate = DateTime.Today.AddDays(-1);
                        _maxDate = _minDate;
                        if (AlreadyExportedToday(di))
                        {
                            _log.Debug("already exported data today");
                            return 0;
                        }
                        _log.Warn($"attempting to export for yesterday {_minDate:ddd yyyy-MM-dd}");
                    }

                    // Opens and closes each database once, so an unreachable server fails the run
                    // before any file is written.
                    SetupConnections();

                    // Only the default mode waits for the warehouse. If any store lacks
                    // yesterday's data, the run returns 0 with no files and no zip, so a later run
                    // the same day tries again.
                    if (!_historyMode)
                    {
                        using (var dwCn = new SqlConnection(_dwCb.ConnectionString))
                        {
                            var dataAvail = IsDataAvail(dwCn);
                            if (!dataAvail)
                                return 0;
                        }
                    }

                    Export(di);

                    // Zip returns null only when the export directory holds no .txt file. It packs
                    // every .txt file there, not only those written above.
                    var fi = Zip(di);
                    if (fi == null)
                        _log.Warn("nothing to send");
                    else
                        Upload(fi);

                    return 0;
                }
                catch (Exception ex)
                {
                    // SQL, file, zip and upload errors from every step arrive here and produce
                    // exit code -1.
                    app.HandleException(ex);
                    return -1;
                }
            }
        }

        /// <summary>
        /// Compares only the date part of the newest zip's local LastWriteTime with today.
        /// </summary>
        static bool AlreadyExportedToday(DirectoryInfo dirInfo)
        {
            // A zip is deleted locally only when its upload fails, so the newest one records the
            // last successful export. An empty directory means not yet exported.
            var fi = dirInfo.GetFileSystemInfos("*.zip").OrderByDescending(x => x.LastWriteTime).FirstOrDefault();
            if (fi == null)
                return false;
            else
                return fi.LastWriteTime.Date == DateTime.Today;
        }

        /// <summary>
        /// The application-database files come first. ExportStores must run before
        /// ExportPromotions, because its returned store ids drive the per-store promotion queries.
        /// Each connection is opened once and shared by its exporters. An exception in one exporter
        /// skips the rest and leaves earlier files in the directory.
        /// </summary>
        static void Export(DirectoryInfo dirInfo)
        {
            using (var appCn = new SqlConnection(_appCb.ConnectionString))
            {
                appCn.Open();

                var stores = ExportStores(appCn, dirInfo);
                ExportDepartments(appCn, dirInfo);
                ExportSubdepartments(appCn, dirInfo);
                ExportItems(appCn, dirInfo);
                ExportRetails(appCn, dirInfo);
                ExportPromotions(appCn, dirInfo, stores);
            }

            using (var dwCn = new SqlConnection(_dwCb.ConnectionString))
            {
                dwCn.Open();

                ExportStoreTotals(dwCn, dirInfo);
                ExportDepartmentTotals(dwCn, dirInfo);
                ExportSubdepartmentTotals(dwCn, dirInfo);
                ExportItemMovement(dwCn, dirInfo);
            }
        }

        /// <summary>
        /// Writes one line per major department, as id then trimmed name. The same row-writing
        /// pattern appears in every exporter below.
        /// </summary>
        static void ExportDepartments(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "departments.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                // Dapper's non-generic Query returns dynamic rows. Cast to IDictionary, they yield
                // their values in select-list order. The replace expressions have no column alias,
                // so position is the only way the loop reaches them.
                var results = cn.Query(@"select
	MajorDepartmentId
	,replace(rtrim(ltrim(MajorDepartmentName)),'|','~')
from
	MajorDepartment
order by
	MajorDepartmentId");

                int lineCnt = 0;
                foreach (var line in results)
                {
                    var dict = line as IDictionary<string, object>;

                    // Each ElementAt(i++) takes the next column by position. Adding, removing or
                    // reordering a select column needs the same change to these writes, or fields
                    // shift. Example: id 5 and name Grocery give "5|Grocery|".
                    int i = 0;
                    sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                    sw.WriteLine($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    lineCnt++;
                }

                _log.Debug($"  {lineCnt:n0} lines written");
            }
        }

        /// <summary>
        /// Writes thirteen fields per product, ordered by UPC. The inner joins drop products that
        /// lack a matching brand, status or type row. The left join to the category view keeps
        /// products without a category, and their five category fields print empty because null
        /// values format as nothing.
        /// </summary>
        static void ExportItems(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "items.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                var results = cn.Query(@"select 
	p.upc
	,replace(rtrim(ltrim(b.brandname)),'|','~')
	,replace(rtrim(ltrim(p.branditemdescription)),'|','~')
	,p.productsize
	,p.productuom
	,p.departmentid
	,replace(rtrim(ltrim(pstat.ProductStatusDescription)),'|','~')
	,replace(rtrim(ltrim(ptype.ProductTypeDescription)),'|','~')
	,replace(rtrim(ltrim(ccv.cc1_desc)),'|','~')
	,replace(rtrim(ltrim(ccv.cc2_desc)),'|','~')
	,replace(rtrim(ltrim(ccv.cc3_desc)),'|','~')
	,replace(rtrim(ltrim(ccv.cc4_desc)),'|','~')
	,replace(rtrim(ltrim(ccv.cc5_desc)),'|','~')
from
	Product p
inner join Brand b on
	b.BrandId = p.BrandId
inner join ProductStatus pstat on 
	pstat.ProductStatus = p.ProductStatus
inner join ProductType ptype on
	ptype.ProductType = p.ProductType
left outer join categoryclass_view ccv on
	cc5_id = p.SectionId
--where
--	p.ProductType not in ('6', '7')
order by
	upc");

                int lineCnt = 0;
                foreach (var line in results)
                {
                    var dict = line as IDictionary<string, object>;

                    int i = 0;
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    // If productsize comes back numeric, n3 gives three decimals with the
                    // culture's group separator. For example, 1234.5 becomes 1,234.500 under
                    // en-US.
                    sw.Write($"{dict.ElementAt(i++).Value:n3}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.WriteLine($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    lineCnt++;
                }

                _log.Debug($"  {lineCnt:n0} lines written");
            }
        }

        /// <summary>
        /// Writes the promotion lines of every store from ExportStores into one file, running one
        /// query per store in list order. Batch selection uses the server's GETDATE, not _minDate
        /// or _maxDate, so -history and -date do not change which promotions appear.
        /// </summary>
        static void ExportPromotions(SqlConnection cn, DirectoryInfo di, List<int> stores)
        {
            var filepath = Path.Combine(di.FullName, "promotions.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {

                int lineCnt = 0;
                foreach (var storeId in stores)
                {
                    // A batch is included when it started on or before today and ends after today,
                    // and its price method is A or B. PriceAmt subtracts the coupon UPC's normal
                    // store price when that price exists and its DealQty is null or ends in digit
                    // 1. For example, a special of 3.99 and a coupon of 0.50 give 3.49. A
                    // MixMatchCode of 0 becomes NULL and prints empty.
                    var results = cn.Query(@"SELECT
	pbs.StoreId
	,pbh.BatchId
	,REPLACE(rtrim(ltrim(pbh.Description)), '|', '~') AS Description
	,LEFT(CONVERT(VARCHAR(100), pbh.StartDate, 120), 10) AS StartDate
	,LEFT(CONVERT(VARCHAR(100), pbh.EndDate, 120), 10) AS EndDate
	,pbd.UPC
	,pbd.BatchDealQty AS PriceMult
	,CASE
		WHEN ppcoup.Price IS NOT NULL AND (ppcoup.DealQty IS NULL OR RIGHT(CAST(ppcoup.DealQty AS VARCHAR(2)),1) = '1') THEN pbd.BatchSpecialPrice - ppcoup.Price
		ELSE pbd.BatchSpecialPrice
	END AS PriceAmt
	,CASE
		WHEN pbd.BatchMultiPriceGroup = 0 THEN NULL
		ELSE pbd.BatchMultiPriceGroup
	END AS MixMatchCode
FROM
	ProductBatchDetail pbd
INNER JOIN ProductBatchHeader pbh ON
	pbh.BatchId = pbd.BatchId
	AND pbh.EndDate IS NOT NULL
INNER JOIN ProductBatchStore pbs ON
	pbs.BatchId = pbh.BatchId
	AND pbs.StoreId = @p1
LEFT OUTER JOIN ProductPrice ppcoup ON
	ppcoup.UPC = pbd.CouponUPC
	AND ppcoup.StoreId = @p1
	AND ppcoup.PriceType = 'N'
WHERE
	pbh.StartDate <= CAST(GETDATE() AS DATE)
	AND pbh.EndDate > CAST(GETDATE() AS DATE)
	AND pbd.BatchPriceMethod IN ('A', 'B')
	AND (ppcoup.PriceMethod IS NULL OR ppcoup.PriceMethod IN ('A'))
", new { P1 = storeId });

                    // iLineCnt restarts for each store for the per-store log line. lineCnt keeps
                    // the file total.
                    int iLineCnt = 0;
                    foreach (var line in results)
                    {
                        var dict = line as IDictionary<string, object>;

                        int i = 0;
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                        // StartDate and EndDate already arrive as ten-character text from the SQL
                        // CONVERT, so the date format string has no effect and the text passes
                        // through.
                        sw.Write($"{dict.ElementAt(i++).Value:yyyy-MM-dd}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:yyyy-MM-dd}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:n2}{FIELD_DELIM}");
                        sw.WriteLine($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        iLineCnt++;
                        lineCnt++;
                    }

                    _log.Debug($"  {iLineCnt:n0} lines written for {storeId:g0}");
                }

                _log.Debug($"  {lineCnt:n0} total lines ");
            }
        }

        /// <summary>
        /// Writes one line per UPC and store for normal (type N) prices, ordered by UPC then store.
        /// A product needs a ProductStore row and a Register4680 row for that store, and product
        /// types 6 and 7 are excluded.
        /// </summary>
        static void ExportRetails(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "retails.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                var results = cn.Query(@"select 
	ppn.StoreId
	,ppn.Upc
	,ppn.PriceMethod
	,ppn.DealQty
	,ppn.Price
	,ppn.DealPrice
	,ps.PosValid
	,reg.WeightPriceRequired
from
	Product p
inner join ProductPrice ppn on
	ppn.Upc = p.Upc
	and ppn.PriceType = 'N'
inner join ProductStore ps on
	ps.Upc = ppn.Upc
	and ps.StoreId = ppn.StoreId
inner join Register4680 reg on
	reg.Upc = ppn.Upc
	and reg.StoreId = ppn.StoreId
where
	p.ProductType not in ('6', '7')
order by
	ppn.Upc
	,ppn.StoreId");

                int lineCnt = 0;
                foreach (var line in results)
                {
                    var dict = line as IDictionary<string, object>;

                    int i = 0;
                    sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                    // Price and DealPrice use n2: two decimals with the culture's group separator.
                    sw.Write($"{dict.ElementAt(i++).Value:n2}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value:n2}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.WriteLine($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    lineCnt++;
                }

                _log.Debug($"  {lineCnt:n0} lines written");
            }
        }

        /// <summary>
        /// Writes id and name for each store except the HQ row, and returns the ids in StoreId
        /// order for ExportPromotions. An empty result gives an empty list, and the promotions file
        /// is then empty.
        /// </summary>
        static List<int> ExportStores(SqlConnection cn, DirectoryInfo di)
        {
            var result = new List<int>();

            var filepath = Path.Combine(di.FullName, "stores.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                var results = cn.Query(@"select
	StoreId
	,replace(rtrim(ltrim(StoreName)),'|','~')
from
	StoreConfig
where
	SoftwareVersion <> 'HQ'
order by
	StoreId");

                int lineCnt = 0;
                foreach (var line in results)
                {
                    var dict = line as IDictionary<string, object>;

                    int i = 0;
                    // Reads column 0 without advancing i, so the next write prints the same id.
                    // Convert.ToInt32 throws if the id is null.
                    result.Add(Convert.ToInt32(dict.ElementAt(i).Value));
                    sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                    sw.WriteLine($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    lineCnt++;
                }

                _log.Debug($"  {lineCnt:n0} lines written");
            }

            return result;
        }

        /// <summary>
        /// Writes id, name, major department id and key UPC code for each department, ordered by
        /// id.
        /// </summary>
        static void ExportSubdepartments(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "subdepartments.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                var results = cn.Query(@"select
	DepartmentId
	,replace(rtrim(ltrim(DepartmentName)),'|','~')
	,MajorDepartmentId
	,DepartmentKeyUpcCode
from
	Department
order by
	DepartmentId");

                int lineCnt = 0;
                foreach (var line in results)
                {
                    var dict = line as IDictionary<string, object>;

                    int i = 0;
                    sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                    sw.WriteLine($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                    lineCnt++;
                }

                _log.Debug($"  {lineCnt:n0} lines written");
            }
        }

        /// <summary>
        /// Runs one query per day from _minDate to _maxDate inclusive and appends every day to the
        /// same file. Rows are summed across transaction-log files per store, day and department.
        /// </summary>
        static void ExportDepartmentTotals(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "departmenttotals.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                DateTime date = _minDate;
                int lineCnt = 0;
                while (date <= _maxDate)
                {
                    var results = cn.Query(@"select 
	t.store_key
	,d.calendar_date
	,t.department_key
	,sum(t.sales_dollar_amount)
	,sum(t.customer_count)
	,sum(t.item_count)
from 
	daily_department_sales t
inner join tlog_history th on
	th.tlog_file_key = t.tlog_file_key
inner join date_dim d on
	d.date_key = th.tlog_date_key
where
	d.calendar_date = @p1
group by 
	t.store_key
	,d.calendar_date
	,t.department_key
order by
	d.calendar_date
	,t.store_key
	,t.department_key", new { P1 = date });

                    int cnt = 0;
                    foreach (var line in results)
                    {
                        var dict = line as IDictionary<string, object>;

                        int i = 0;
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:yyyy-MM-dd}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        // The custom format gives two decimals, no group separator and at least
                        // one integer digit. For example, 1234.5 becomes 1234.50 and 0.5 becomes
                        // 0.50. The decimal mark follows the current culture.
                        sw.Write($"{dict.ElementAt(i++).Value:#############0.00}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.WriteLine($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        cnt++;
                        lineCnt++;
                    }

                    _log.Debug($"  {cnt:n0} department total lines written for {date:ddd yyyy-MM-dd}, {lineCnt:n0} total lines...");

                    date = date.AddDays(1);
                }

                _log.Debug($"  {lineCnt:n0} total lines written");
            }
        }

        /// <summary>
        /// Writes summed quantity, sales dollars and regular-price extended amount (unit price
        /// times quantity) per store, day and UPC, one query per day in the range.
        /// </summary>
        static void ExportItemMovement(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "itemmovement.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                DateTime date = _minDate;
                int lineCnt = 0;
                while (date <= _maxDate)
                {
                    // The query receives midnight of the loop day through date.Date.
                    var results = cn.Query(@"select 
	t.store_key
	,d.calendar_date
	,p.upc
	,sum(t.sales_quantity)
	,sum(t.sales_dollar_amount)
	,sum(t.regular_retail_unit_price * t.sales_quantity)
from 
	daily_sales_fact t
inner join tlog_history th on
	th.tlog_file_key = t.tlog_file_key
inner join date_dim d on
	d.date_key = th.tlog_date_key
inner join product_dim p on
	p.product_key = t.product_key
where
	d.calendar_date = @p1
group by 
	t.store_key
	,d.calendar_date
	,p.upc
order by
	d.calendar_date
	,t.store_key
	,p.upc", new { P1 = date.Date });

                    int cnt = 0;
                    foreach (var line in results)
                    {
                        var dict = line as IDictionary<string, object>;

                        int i = 0;
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:yyyy-MM-dd}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value}{FIELD_DELIM}");
                        // By position, the fourth field (summed quantity) gets two decimals, and
                        // the fifth and sixth get g0.
                        sw.Write($"{dict.ElementAt(i++).Value:#############0.00}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.WriteLine($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        lineCnt++;
                        cnt++;
                    }

                    _log.Debug($"  {cnt:n0} item movement lines written for {date:ddd yyyy-MM-dd}, {lineCnt:n0} total lines...");

                    date = date.AddDays(1);
                }

                _log.Debug($"  {lineCnt:n0} total lines written");
            }
        }

        /// <summary>
        /// Writes customer count, item count and sales dollars per store and day. The dollars come
        /// from department sales, summed per store in the CTE.
        /// </summary>
        static void ExportStoreTotals(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "storetotals.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                DateTime date = _minDate;
                int lineCnt = 0;
                while (date <= _maxDate)
                {
                    // The CTE has one row per store, so max() just carries that single sum through
                    // the GROUP BY. The inner join to it drops a store that has counts but no
                    // department sales that day.
                    var results = cn.Query(@";with cte as (
	select 
		s.store_key
		,sum(s.sales_dollar_amount) as sales_dollar_amount
	from
		daily_department_sales s 
	inner join tlog_history th on
		th.tlog_file_key = s.tlog_file_key
	inner join date_dim d on
		d.date_key = th.tlog_date_key
	where
		d.calendar_date = @p1
	group by 
		s.store_key
)
select 
	t.store_key
	,d.calendar_date
	,sum(t.customer_count)
	,sum(t.item_count)
	,max(cte.sales_dollar_amount)
from 
	daily_total_store_counts t
inner join tlog_history th on
	th.tlog_file_key = t.tlog_file_key
inner join date_dim d on
	d.date_key = th.tlog_date_key
inner join cte on 
	cte.store_key = t.store_key
where
	d.calendar_date = @p1
group by 
	t.store_key
	,d.calendar_date
order by
	d.calendar_date
	,t.store_key", new { P1 = date });

                    int cnt = 0;
                    foreach (var line in results)
                    {
                        var dict = line as IDictionary<string, object>;

                        int i = 0;
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:yyyy-MM-dd}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.WriteLine($"{dict.ElementAt(i++).Value:#############0.00}{FIELD_DELIM}");
                        lineCnt++;
                        cnt++;
                    }

                    _log.Debug($"  {cnt:n0} store total lines written for {date:ddd yyyy-MM-dd}, {lineCnt:n0} total lines...");

                    date = date.AddDays(1);
                }

                _log.Debug($"  {lineCnt:n0} total lines written");
            }
        }

        /// <summary>
        /// Same shape as ExportDepartmentTotals, keyed by subdepartment instead of department.
        /// </summary>
        static void ExportSubdepartmentTotals(SqlConnection cn, DirectoryInfo di)
        {
            var filepath = Path.Combine(di.FullName, "subdepartmenttotals.txt");
            _log.Debug($"exporting to {filepath}");

            using (var sw = File.CreateText(filepath))
            {
                DateTime date = _minDate;
                int lineCnt = 0;
                while (date <= _maxDate)
                {
                    var results = cn.Query(@"select 
	t.store_key
	,d.calendar_date
	,t.subdepartment_key
	,sum(t.sales_dollar_amount)
	,sum(t.customer_count)
	,sum(t.item_count)
from 
	daily_subdepartment_sales t
inner join tlog_history th on
	th.tlog_file_key = t.tlog_file_key
inner join date_dim d on
	d.date_key = th.tlog_date_key
where
	d.calendar_date = @p1
group by 
	t.store_key
	,d.calendar_date
	,t.subdepartment_key
order by
	d.calendar_date
	,t.store_key
	,t.subdepartment_key", new { P1 = date });

                    int cnt = 0;
                    foreach (var line in results)
                    {
                        var dict = line as IDictionary<string, object>;

                        int i = 0;
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:yyyy-MM-dd}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:#############0.00}{FIELD_DELIM}");
                        sw.Write($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        sw.WriteLine($"{dict.ElementAt(i++).Value:g0}{FIELD_DELIM}");
                        lineCnt++;
                        cnt++;
                    }

                    _log.Debug($"  {cnt:n0} subdepartment total lines written for {date:ddd yyyy-MM-dd}, {lineCnt:n0} total lines...");

                    date = date.AddDays(1);
                }

                _log.Debug($"  {lineCnt:n0} total lines written");
            }
        }

        /// <summary>
        /// Returns true only when every store in tlog_history has yesterday as its latest log date.
        /// A later or earlier date marks the store not ready. Every store is checked and logged,
        /// not only the first laggard. With no rows at all, the result stays true.
        /// </summary>
        static bool IsDataAvail(SqlConnection cn)
        {
            var dateYesterday = DateTime.Today.AddDays(-1);
            _log.Debug($"checking if all stores have data for yesterday {dateYesterday:ddd yyyy-MM-dd}");

            bool complete = true;
            var results = cn.Query(@"select
	s.store_key
	,cast(max(d.calendar_date) as date) as MostRecentTlogDate
from
	tlog_history th
inner join store_dim s on
	s.store_key = th.store_key
inner join date_dim d on
	d.date_key = th.tlog_date_key
group by
	s.store_key");

            foreach (var line in results)
            {
                var dict = line as IDictionary<string, object>;

                int storeId = Convert.ToInt32(dict.ElementAt(0).Value);
                // Both sides are midnight dates, because the SQL casts to date and dateYesterday
                // comes from DateTime.Today, so the equality compares whole days.
                DateTime mostRecentTlogDate = Convert.ToDateTime(dict.ElementAt(1).Value);

                if (mostRecentTlogDate == dateYesterday)
                {
                    _log.Debug($"most recent tlog crunched for {storeId} dated {mostRecentTlogDate:ddd yyyy-MM-dd}, {DateTime.Today.Subtract(mostRecentTlogDate.Date).Days} days ago - OK");
                }
                else
                {
                    _log.Warn($"most recent tlog crunched for {storeId} was {mostRecentTlogDate:ddd yyyy-MM-dd}, {DateTime.Today.Subtract(mostRecentTlogDate.Date).Days} days ago - NOT READY");
                    complete = false;
                }
            }

            return complete;
        }

        static void SetupConnections()
        {
            // The application database uses the profile named by the default connection. The
            // warehouse always uses the profile named Dw.
            var profileName = CTS.Data.DataController.DefaultConnection.Name;

            _appCb = new SqlConnectionStringBuilder();
            _appCb.PersistSecurityInfo = true;
            _appCb.ConnectionString = CTS.Data.DataController.ConnectionProfile.Connections[profileName].ConnectString;

            // test app connection
            _log.Debug($"testing app db connection");
            using (SqlConnection cn = new SqlConnection(_appCb.ConnectionString))
            {
                // Open throws if the server or credentials fail, and the exception reaches Main's
                // catch before any export starts.
                cn.Open();
                _log.Debug($"app db ok");
            }

            _dwCb = new SqlConnectionStringBuilder();
            _dwCb.PersistSecurityInfo = true;
            _dwCb.ConnectionString = CTS.Data.DataController.ConnectionProfile.Connections["Dw"].ConnectString;

            // test dw connection
            _log.Debug($"testing dw db connection");
            using (SqlConnection cn = new SqlConnection(_dwCb.ConnectionString))
            {
                cn.Open();
                _log.Debug($"dw db ok");
            }
        }

        /// <summary>
        /// Sends the zip, then an empty complete.txt marker, over one session. Host, user,
        /// password, protocol, optional host-key fingerprint and optional remote folder all come
        /// from appSettings.
        /// </summary>
        static void Upload(FileInfo fi)
        {
            SessionOptions sessionOptions = new SessionOptions();
            sessionOptions.HostName = ConfigurationManager.AppSettings["FtpHost"];
            sessionOptions.UserName = ConfigurationManager.AppSettings["FtpUser"];
            sessionOptions.Password = ConfigurationManager.AppSettings["FtpPass"];
            // FTP and SFTP in any letter case select that protocol. Any other value is logged and
            // falls back to Ftp.
            switch (ConfigurationManager.AppSettings["FtpProtocol"].ToUpper())
            {
                case "FTP":
                    sessionOptions.Protocol = Protocol.Ftp;
                    break;
                case "SFTP":
                    sessionOptions.Protocol = Protocol.Sftp;
                    break;
                default:
                    _log.Warn($"unsupported ftp protocol '{ConfigurationManager.AppSettings["FtpProtocol"]}', defaulting to 'Ftp'");
                    sessionOptions.Protocol = Protocol.Ftp;
                    break;
            }
            // A name that is in Protocol, in any case, gives the protocol the session uses; for
            // any other name the switch's choice stands.
            if (Enum.TryParse(ConfigurationManager.AppSettings["FtpProtocol"], true, out Protocol protocol))
                sessionOptions.Protocol = protocol;

            // The fingerprint is only used for SFTP sessions, and a blank setting leaves it unset.
            if (sessionOptions.Protocol == Protocol.Sftp)
            {
                var hostKeyFingerprint = ConfigurationManager.AppSettings["SshHostKeyFingerprint"];
                if (!string.IsNullOrWhiteSpace(hostKeyFingerprint))
                    sessionOptions.SshHostKeyFingerprint = hostKeyFingerprint;
            }

            using (Session session = new Session())
            {
                // Connect
                _log.Debug($"connecting to {sessionOptions.HostName} as {sessionOptions.UserName} using {sessionOptions.Protocol}");
                // A failed connection throws out of Upload. The zip then stays on disk and counts
                // as today's export for AlreadyExportedToday.
                session.Open(sessionOptions);

                // upload file
                string uploadTo = fi.Name;
                // The remote path joins UploadPath and the file name with "/", so an UploadPath of
                // inbound gives inbound/<name>.zip. A blank setting uploads into the session's
                // starting folder.
                if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["UploadPath"]))
                    uploadTo = ConfigurationManager.AppSettings["UploadPath"] + "/" + fi.Name;
                _log.Debug($"uploading {fi.FullName} to {uploadTo}");
                // The false argument keeps the local zip after transfer, because
                // AlreadyExportedToday relies on it being there.
                TransferOperationResult transferResult = session.PutFiles(fi.FullName, uploadTo, false, null);
                _log.Debug($"results: {transferResult.IsSuccess}");

                if (transferResult.IsSuccess)
                    _log.Debug("upload successful");
                else
                {
                    _log.Error($"error uploading {fi.FullName}");
                    for (int i = 0; i < transferResult.Failures.Count; i++)
                        _log.Error($"{transferResult.Failures[i].Message}");
                    // When the archive upload fails, complete.txt is not sent, so the receiver
                    // never sees a marker for a partial archive. The zip is deleted, as it records
                    // no successful export, and the run fails.
                    fi.Delete();
                    throw new Exception($"error uploading {fi.FullName}");
                }

                // create, upload and delete the 'complete' file
                FileInfo fiComplete = null;
                try
                {
                    fiComplete = new FileInfo(Path.Combine(fi.DirectoryName, "complete.txt"));
                    File.WriteAllText(fiComplete.FullName, "");

                    uploadTo = fiComplete.Name;
                    if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["UploadPath"]))
                        uploadTo = ConfigurationManager.AppSettings["UploadPath"] + "/" + fiComplete.Name;
                    _log.Debug($"uploading {fiComplete.FullName} to {uploadTo}");
                    // The true argument removes the local marker once it is sent. The finally
                    // block removes it in the other cases.
                    TransferOperationResult completeResult = session.PutFiles(fiComplete.FullName, uploadTo, true, null);
                    _log.Debug($"results: {completeResult.IsSuccess}");
                    if (!completeResult.IsSuccess)
                        throw new Exception($"error uploading {fiComplete.FullName}", completeResult.Failures[0]);
                }
                finally
                {
                    // Errors from deleting the marker are ignored, so they cannot replace an
                    // upload exception already on its way out.
                    try
                    {
                        if (File.Exists(fiComplete.FullName))
                        {
                            _log.Debug($"delete {fiComplete.FullName}");
                            File.Delete(fiComplete.FullName);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when no .txt file exists. Otherwise it creates a zip named from the local
        /// time and returns its FileInfo.
        /// </summary>
        static FileInfo Zip(DirectoryInfo di)
        {
            var filesToZip = di.GetFileSystemInfos("*.txt");

            if (filesToZip.Length == 0)
            {
                _log.Warn("no files exported");
                return null;
            }

            // Example: 9:30:00 on a day formatted as yyMMdd d gives the name d-093000.zip in the
            // export directory.
            var filepath = Path.Combine(di.FullName, $"{DateTime.Now:yyMMdd-hhmmss}.zip");
            _log.Debug($"zipping to {filepath}");
            using (ZipArchive arch = new ZipArchive(filepath))
            {
                foreach (var file in filesToZip)
                {
                    _log.Debug($"  {file.Name}");
                    // The "\" target places each file at the archive root, with no folder
                    // structure.
                    arch.Add(file.FullName, @"\", TraversalMode.NonRecursive);
                }
            }

            // delete inputs
            foreach (var file in filesToZip)
                File.Delete(file.FullName);

            // The text files are deleted only after the archive is disposed and written. If
            // zipping throws, they stay until the next export recreates them with File.CreateText.
            return new FileInfo(filepath);
        }

    }
}
