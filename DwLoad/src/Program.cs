/*
 * Copies a fixed set of source tables into a data warehouse in four phases, using the bcp
 * command-line tool and a chain of stored procedures. Main takes a mutex, rejects ChainStore
 * installs and hands over to DoWork, which runs the phases in a fixed order. First, each source
 * query is exported to a delimited "<table>.dat" file in the load folder read from dw_param. Next,
 * each file is bulk-loaded into a truncated raw table of the same name. Then all the files are
 * zipped into a timestamped archive. Last, stored procedures build the dimensions from the raw
 * tables and record a status row. One list from GetDataSources drives the export, import and zip
 * phases, so file names and table names stay in step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using NLog;
using Ionic.Zip;
using System.Threading;
using System.Security;
using System.Security.Principal;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using System.Linq;
using CydeRex.Biz.Dw;
using CydeRex.Biz.Dw.Poco;
using CydeRex.Shared.Biz;
namespace CydeRex
{
    /// <summary>
    /// Pairs a warehouse raw table with the query that fills it; DestTable also names the
    /// intermediate "&lt;DestTable&gt;.dat" file that the export writes and the import and zip
    /// phases read.
    /// </summary>
    public class LoadDataSource
    {
        public LoadDataSource(string destTable, string sql)
        {
            Sql = sql;
            DestTable = destTable;
        }
        public string DestTable { get; set; }
        public string Sql { get; set; }
    }
    class DwLoad
    {
        /// <summary>
        /// Given without a directory, so the executable is located by the normal process-start
        /// search rather than a fixed path.
        /// </summary>
        const string BCP_PROGRAM = "bcp.exe";
        /* ------------------------------------------------------------------------------------------ */
        static void Main(string[] args)
        {
            using (ConsoleApp ca = new ConsoleApp(args))
            {
                try
                {
                    // If AcquireMutex reports false, Main returns without doing any work.
                    if (!ca.AcquireMutex())
                        return;

                    if (Settings.Licensing.StoreType == StoreType.ChainStore)
                    {
                        _log.Info("Not allowed for InstallType 'ChainStore");
                        return;
                    }
                    DoWork(ca);
                }
                catch (Exception ex)
                {
                    // Exceptions from every phase end here, including the "BCP failed" exceptions
                    // thrown by the export and import loops and errors from the stored procedures.
                    ca.HandleException(ex);
                }
            }
        }
        /* ------------------------------------------------------------------------------------------ */
        static void DoWork(ConsoleApp ca)
        {
            // Built once and passed to each phase, so the export, import and zip steps walk the
            // same tables in the same order.
            List<LoadDataSource> sources = GetDataSources();

            // mainCn is used only by VerifyStoreCounts; dwCn supplies the load path. The import
            // and load phases open their own Dw connections.
            using (SqlConnection mainCn = Utils.NewConnection(ConnectionType.Store))
            using (SqlConnection dwCn = Utils.NewConnection(ConnectionType.Dw))
            {
                // Throws DataException when dw_param has no load_path row, so nothing is created
                // or exported.
                string dwPath = GetDwPath(dwCn);
                if (!Directory.Exists(dwPath))
                {
                    _log.Info("creating {0}", dwPath);
                    Directory.CreateDirectory(dwPath);
                }

                // ZipRawData rebuilds this same path on its own, so the "archive" name must stay
                // the same in both places.
                string archivePath = Path.Combine(dwPath, "archive");
                if (!Directory.Exists(archivePath))
                {
                    _log.Info("creating {0}", archivePath);
                    Directory.CreateDirectory(archivePath);
                }

                if (!VerifyStoreCounts(mainCn, dwCn))
                    return;

                // The phases must keep this order: the import reads the .dat files the export
                // wrote, the zip archives those files, and the stored procedures read the raw
                // tables the import filled.
                if (!ExportRawData(dwPath, sources))
                    return;

                ca.LogElapsedTime();

                if (!ImportRawData(dwPath, sources))
                    return;

                ca.LogElapsedTime();

                if (!ZipRawData(dwPath, sources))
                    return;

                ca.LogElapsedTime();

                if (!ProcessLoadData())
                    return;
            }
        }

        /* ------------------------------------------------------------------------------------------ */
        static string GetDwPath(SqlConnection dwCn)
        {
            // SingleOrDefault returns null when no row matches, which the check below turns into
            // an error. If more than one load_path row exists, it throws.
            DwParam param = dwCn.Query<DwParam>("SELECT * FROM dw_param WHERE param_name=@p1", new { p1 = "load_path" }).SingleOrDefault();
            if (param == null)
                throw new DataException(string.Format("no record found in dw_param for param_name={0}", "load_path"));

            // Whitespace around the stored value is removed before the value is used as a
            // directory.
            return param.param_value.Trim();
        }
        /* ------------------------------------------------------------------------------------------ */
        static bool ZipRawData(string dwPath, List<LoadDataSource> sources)
        {
            string archivePath = Path.Combine(dwPath, "archive");
            // The stamp has second resolution and uses local time, giving names of the form
            // dwload-yyyy-MM-dd_HHmmss.zip.
            string zipFile = Path.Combine(archivePath, string.Format("dwload-{0:yyyy-MM-dd_HHmmss}.zip", DateTime.Now));

            _log.Info("writing {0}", zipFile);
            using (ZipFile zip = new ZipFile(zipFile))
            {
                zip.CompressionLevel = Ionic.Zlib.CompressionLevel.Default;
                // In DotNetZip, a threshold of -1 turns off parallel deflate, so each entry is
                // compressed on a single thread.
                zip.ParallelDeflateThreshold = -1;

                foreach (LoadDataSource lds in sources)
                {
                    string sourceFile = Path.Combine(dwPath, string.Format("{0}.dat", lds.DestTable));

                    _log.Debug("adding {0}", sourceFile);

                    // The empty directory argument puts each file at the archive root. Entry names
                    // stay distinct because every DestTable in the list is different.
                    zip.AddFile(sourceFile, "");
                }

                // The .dat files are left in place after archiving; the next export writes over
                // them.
                zip.Save();
            }
            return true;
        }
        /* ------------------------------------------------------------------------------------------ */
        static bool ProcessLoadData()
        {
            int dateKey = int.Parse(string.Format("{0:yyyyMMdd}", DateTime.Today));

            using (SqlConnection cn = Utils.NewConnection(ConnectionType.Dw))
            {
                // The procedures share one connection and run in numbered order, validation first
                // and then the dimensions. If one throws, the later procedures and the status
                // update below do not run.
                RunProc("DwLoad_Product_004_ValidateRawTables", cn);
                RunProc("DwLoad_Product_005_HandleDepartmentDimensions", cn);
                RunProc("DwLoad_Product_006_HandlePricingBucketDimension", cn);
                RunProc("DwLoad_Product_007_HandleSupplierDimension", cn);
                RunProc("DwLoad_Product_008_HandleProductDimension", cn);
                RunProc("DwLoad_Product_009_HandleSupplierProductDimension", cn);
                RunProc("DwLoad_Product_010_HandleProductStoreDimension", cn);

                // The "dwload.product" status is stamped with the current time only after every
                // procedure has succeeded.
                cn.Execute("EXEC StatusCode_InsertUpdate @p1, @p2", new { p1 = "dwload.product", p2 = DateTime.Now });
            }
            return true;
        }
        /* ------------------------------------------------------------------------------------------ */
        static void RunProc(string proc, SqlConnection cn)
        {
            // Shared by each step of the load phase: logs the procedure name, runs it, then logs
            // how long it took.
            Stopwatch sw = new Stopwatch();
            sw.Start();
            _log.Info(proc);
            // Runs as a stored procedure by name with no parameters, under a 900-second
            // (15-minute) command timeout instead of the provider default.
            cn.Execute(proc, null, null, 900, CommandType.StoredProcedure);

            sw.Stop();
            // Milliseconds are padded to three digits after the dot, so 5 s 42 ms logs as "5.042s".
            _log.Info("     > {0}h {1}m {2}.{3:000}s", sw.Elapsed.Hours, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds);
        }
        /* ------------------------------------------------------------------------------------------ */
        static bool ImportRawData(string dwPath, List<LoadDataSource> sources)
        {
            // The builder splits the Dw connection string into the server, database, user and
            // password that bcp takes as separate switches.
            string connectString = CTS.Data.DataController.ConnectionProfile.Connections["Dw"].ConnectString;
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder() { PersistSecurityInfo = true, ConnectionString = connectString };

            Stopwatch sw = new Stopwatch();
            // Must match the field terminator the export used, or the columns will not line up. A
            // field value that contains this character would split into extra fields on import.
            char DELIM = '¬';
            using (SqlConnection dwCn = Utils.NewConnection(ConnectionType.Dw))
            {
                foreach (LoadDataSource lds in sources)
                {
                    _log.Info("import '{0}'.dat", lds.DestTable);

                    // Truncating first makes each raw table hold only the rows from this file. If
                    // bcp then fails, the table is left empty.
                    dwCn.Execute(string.Format("TRUNCATE TABLE {0}", lds.DestTable));

                    Process bcp = new Process();

                    // Loads "<catalog>..<DestTable>" from "<dwPath>\<DestTable>.dat" in character
                    // mode (-c) with the custom field terminator (-t). With no format file, fields
                    // map to table columns by position.
                    string Arguments = string.Format(@"{0}..{1} IN ""{2}.dat"" -t {3} -c -S {4} -U {5} -P {6} ", sb.InitialCatalog
                        , lds.DestTable
                        , Path.Combine(dwPath, lds.DestTable)
                        , DELIM
                        , sb.DataSource
                        , sb.UserID
                        , sb.Password);

                    sw.Reset();
                    sw.Start();

                    // The mask matches the "-P <password> " text exactly as built above, trailing
                    // space included, so the debug log never shows the password.
                    _log.Debug("{0} {1}", BCP_PROGRAM, Arguments.Replace("-P " + sb.Password + " ", "-P ***** "));

                    // Only standard output is redirected; it is what gets logged and put into the
                    // exception message when bcp fails. Standard error is not captured.
                    bcp.StartInfo = new ProcessStartInfo()
                    {
                        FileName = BCP_PROGRAM
                        , Arguments = Arguments
                        , RedirectStandardError = false
                        , RedirectStandardOutput = true
                        , UseShellExecute = false
                        , WindowStyle = ProcessWindowStyle.Hidden
                        , CreateNoWindow = false
                    };

                    bcp.Start();
                    // Reading all of the output before WaitForExit keeps bcp from blocking on a
                    // full output pipe, which would hang both processes.
                    string output = bcp.StandardOutput.ReadToEnd();
                    bcp.WaitForExit();

                    sw.Stop();
                    _log.Info("     > {0}h {1}m {2}.{3:000}s", sw.Elapsed.Hours, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds);

                    // The exit code is read before Dispose, because the Process object cannot
                    // report it after being disposed.
                    int exitCode = bcp.ExitCode;
                    bcp.Dispose();

                    // A non-zero exit stops the whole run. Tables loaded earlier in the loop keep
                    // their new rows, but the zip and load phases are skipped.
                    if (exitCode != 0)
                    {
                        _log.Warn("ExitCode:{0}", exitCode);
                        _log.Warn("StdOut: {0}", output);

                        throw new Exception(string.Format("BCP failed: {0}", output));
                    }
                }
            }

            return true;
        }
        /* ------------------------------------------------------------------------------------------ */
        static bool ExportRawData(string dwPath, List<LoadDataSource> sources)
        {
            string connectionName = null;
            // ChainHQ installs read from the "Hq" connection profile entry; all other install
            // types read from "Store".
            if (Settings.Licensing.StoreType == StoreType.ChainHQ)
                connectionName = "Hq";
            else
                connectionName = "Store";

            string connectString = CTS.Data.DataController.ConnectionProfile.Connections[connectionName].ConnectString;
            SqlConnectionStringBuilder sb = new SqlConnectionStringBuilder() { PersistSecurityInfo = true, ConnectionString = connectString };

            Stopwatch sw = new Stopwatch();
            char DELIM = '¬';
            foreach (LoadDataSource lds in sources)
            {
                _log.Info("exporting '{0}'", lds.DestTable);

                // The %db% placeholder becomes the source catalog, so "SELECT * FROM %db%..Brand"
                // runs as "SELECT * FROM <catalog>..Brand". The query is wrapped in double quotes
                // below, so it must not contain any.
                string sqlsrc = lds.Sql.Replace("%db%", sb.InitialCatalog);
                Process bcp = new Process();

                // QUERYOUT runs the query on the source server and writes its rows to
                // "<dwPath>\<DestTable>.dat" in character mode, using the same terminator the
                // import expects.
                string Arguments = string.Format(@"""{0}"" QUERYOUT ""{1}.dat"" -t {2} -c -S {3} -U {4} -P {5} ", sqlsrc
                                                                                                              , Path.Combine(dwPath, lds.DestTable)
                                                                                                              , DELIM
                                                                                                              , sb.DataSource
                                                                                                              , sb.UserID
                                                                                                              , sb.Password);

                sw.Reset();
                sw.Start();

                bcp.StartInfo = new ProcessStartInfo()
                {
                    FileName = BCP_PROGRAM
                    , Arguments = Arguments
                    , RedirectStandardError = false
                    , RedirectStandardOutput = true
                    , UseShellExecute = false
                    , WindowStyle = ProcessWindowStyle.Hidden
                    , CreateNoWindow = false
                };

                bcp.Start();
                string output = bcp.StandardOutput.ReadToEnd();
                bcp.WaitForExit();

                sw.Stop();
                _log.Info("     > {0}h {1}m {2}.{3:000}s", sw.Elapsed.Hours, sw.Elapsed.Minutes, sw.Elapsed.Seconds, sw.Elapsed.Milliseconds);

                int exitCode = bcp.ExitCode;
                bcp.Dispose();

                if (exitCode != 0)
                {
                    _log.Warn("ExitCode:{0}", exitCode);
                    _log.Warn("StdOut: {0}", output);

                    throw new Exception(string.Format("BCP failed: {0}", output));
                }

                // pause a sec to let BCP cool its jets
                Thread.Sleep(1000);
            }

            return true;
        }
        /* ------------------------------------------------------------------------------------------ */
        static bool VerifyStoreCounts(SqlConnection mainCn, SqlConnection dwCn)
        {
            return true;
        }
        /* ------------------------------------------------------------------------------------------ */
        static List<LoadDataSource> GetDataSources()
        {

            // The list order sets the order of export, import and archive entries. Because the
            // import maps fields by position, each query's column order must match its raw table;
            // ProductBatchHeader and Supplier list their columns explicitly. ProductPrice is read
            // twice: once filtered to PriceType 'N' for raw_ProductPriceNormal, and once
            // unfiltered for raw_ProductPriceCurrent.
            List<LoadDataSource> result = new List<LoadDataSource>();
            result.Add(new LoadDataSource("raw_AllowanceBatchDetail", "SELECT * FROM %db%..AllowanceBatchDetail"));
            result.Add(new LoadDataSource("raw_AllowanceBatchHeader", "SELECT * FROM %db%..AllowanceBatchHeader"));
            result.Add(new LoadDataSource("raw_BatchDescriptionMaster", "SELECT * FROM %db%..BatchDescriptionMaster"));
            result.Add(new LoadDataSource("raw_Brand", "SELECT * FROM %db%..Brand"));
            result.Add(new LoadDataSource("raw_CategoryClass", "SELECT * FROM %db%..CategoryClass"));
            result.Add(new LoadDataSource("raw_CostAdjustmentTypeMaster", "SELECT * FROM %db%..CostAdjustmentTypeMaster"));
            result.Add(new LoadDataSource("raw_DefaultMarkup", "SELECT * FROM %db%..DefaultMarkup"));
            result.Add(new LoadDataSource("raw_Department", "SELECT * FROM %db%..Department"));
            result.Add(new LoadDataSource("raw_MultistoreSupplier", "SELECT * FROM %db%..MultistoreSupplier"));
            result.Add(new LoadDataSource("raw_Product", "SELECT * FROM %db%..Product"));
            result.Add(new LoadDataSource("raw_ProductBatchDetail", "SELECT * FROM %db%..ProductBatchDetail"));
            result.Add(new LoadDataSource("raw_ProductBatchHeader", "SELECT BatchId, StoreId, ProductBatchTypeId, StartDate, EndDate, Description, Sent, DateSent, ShowInProcessItemUpdates, IsReadOnly, DateSentToRCP, ReleasedTime, CreateTime, LastChangeTime, AutoApplyOnTime, AutoApplyOnSentTime, AutoApplyOffTime, AutoApplyOffSentTime FROM %db%..ProductBatchHeader"));
            result.Add(new LoadDataSource("raw_ProductBatchStore", "SELECT * FROM %db%..ProductBatchStore"));
            result.Add(new LoadDataSource("raw_ProductBatchType", "SELECT * FROM %db%..ProductBatchType"));
            result.Add(new LoadDataSource("raw_ProductCostAdjustment", "SELECT * FROM %db%..ProductCostAdjustment"));
            result.Add(new LoadDataSource("raw_ProductMarkup", "SELECT * FROM %db%..ProductMarkup"));
            result.Add(new LoadDataSource("raw_ProductPriceNormal", "SELECT * FROM %db%..ProductPrice WHERE PriceType='N'"));
            result.Add(new LoadDataSource("raw_ProductSign", "SELECT * FROM %db%..ProductSign"));
            result.Add(new LoadDataSource("raw_ProductStatus", "SELECT * FROM %db%..ProductStatus"));
            result.Add(new LoadDataSource("raw_ProductXref", "SELECT * FROM %db%..ProductXref"));
            result.Add(new LoadDataSource("raw_Supplier", "SELECT SupplierId,SupplierName,SupplierAddress1,SupplierAddress2,SupplierCity,SupplierState,SupplierZip,SupplierPhone,SupplierFax,SupplierModem,SupplierContact,OrderSendProgram,SupplierPhone2,SupplierPhone3,IsActive,IsHighRisk,IsTotalsOnly,IsAutoReconcile,IsApExport,IsDsd,Notes,TotalsOnlyMarkupAmount,IsAuthorizedForReceiving,IsAuthorizedForOrdering,InvoiceToleranceValue,InvoiceTolerancePercent,InvoiceToleranceType,DunsId,SupplierShortName,AllowAdjustCostDuringReceiving,AllowAdjustCostDuringReconciliation FROM %db%..Supplier"));
            result.Add(new LoadDataSource("raw_SupplierProduct", "SELECT * FROM %db%..SupplierProduct"));
            result.Add(new LoadDataSource("raw_ProductPriceCurrent", "SELECT * FROM %db%..ProductPrice"));
            result.Add(new LoadDataSource("raw_ProductStore", "SELECT * FROM %db%..ProductStore"));
            result.Add(new LoadDataSource("raw_Register4680", "SELECT * FROM %db%..Register4680"));
            result.Add(new LoadDataSource("raw_MajorDepartment", "SELECT * FROM %db%..MajorDepartment"));
            result.Add(new LoadDataSource("raw_ProductType", "SELECT * FROM %db%..ProductType"));

            return result;
        }
        /// <summary>
        /// Static logger shared by Main and every phase.
        /// </summary>
        static readonly Logger _log = LogManager.GetCurrentClassLogger();
    }
}
