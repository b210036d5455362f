/*
 * Rebuilds the store's realtime sales summary from one POS transaction log, either the file named
 * with -f or the active log copied from the controller. Lookup tables are read from the Dw and
 * Store databases into static fields, then handed to a Tlog object that loads, parses and
 * processes the file. The resulting subdepartment, department, grouping, store and item totals
 * replace every row of realtime_sales_summary, which is emptied first. The rollup helpers near the
 * end share a caller's connection and transaction: each fills a temp count table and then calls a
 * stored procedure keyed by the log file key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

using CTS;
using CTS.Common;

using CydeRex.Common;
using CydeRex.Pos.Ibm4690;
using CydeRex.Pos.Ibm.Rco;

using NLog;
using CTS.Data;
using CydeRex.Data.AppDb;

namespace CydeRex.Store
{
	class StoreTlogProcProgram
	{
		private static readonly Logger _log = LogManager.GetCurrentClassLogger();

		/// <summary>
		/// UPC string to boxed short subdepartment; the first row seen for a UPC wins, and it is
		/// filled once per run because it is never recreated.
		/// </summary>
		private static Hashtable _itemSubdept = new Hashtable();
		/// <summary>
		/// Boxed short subdepartment key to boxed short department key; Hashtable compares keys
		/// with Equals, so lookups must use short keys because a boxed int of the same value will
		/// not match.
		/// </summary>
		private static Hashtable _subdeptDept = new Hashtable();
		/// <summary>
		/// Boxed short department key to its major grouping string; Add throws if department_dim
		/// returns the same key twice.
		/// </summary>
		private static Hashtable _groupings = new Hashtable();
		private static Hashtable _subdeptDesc = new Hashtable();
		private static Hashtable _deptDesc = new Hashtable();
		/// <summary>
		/// Subdepartment key (int, not short) to its trimmed UPC filter, an empty string where the
		/// column is null.
		/// </summary>
		private static Dictionary<int, string> _subdepartmentPluMap = new Dictionary<int, string>();

		/// <summary>
		/// Returns 0 when usage is shown or the run succeeds, and -1 when the mutex is already held
		/// or any exception reaches this level.
		/// </summary>
		static int Main(string[] args)
		{

			try
			{
				using (var ca = new ConsoleApp(args))
				{
					// A "?" switch only prints usage and exits before the mutex is taken, so it
					// can run alongside a live instance.
					if (ca.CommandLineParser.Params.ContainsKey("?"))
					{
						Console.WriteLine("USAGE: StoreTlogProc [-f filetoprocess]");
						return 0;
					}

					// A second concurrent instance stops here with -1 and never touches the
					// database.
					if (ca.AcquireMutex() == false)
					{
						return -1;
					}

					return DoWork(ca);
				}
			}
			catch (Exception e)
			{
				ExceptionHandler.Handle(e, null);
				return -1;
			}
		}

		/// <summary>
		/// The order is fixed: clear the summary table, build every lookup, resolve the standalone
		/// product, locate the log, then load, parse, process and save. All lookups must be filled
		/// before the Tlog properties are assigned, because the Tlog receives the same Hashtable
		/// instances.
		/// </summary>
		private static int DoWork(ConsoleApp ca)
		{
			using (var appDb = new AppDb(App.Instance.Connection.NewConnection(), "StoreTlogProcProgram"))
			{
				//lets get rid of any stale data
				ClearCurrentData();

				// setup the hashtables we need to process the log faster
				SetupSubdepartmentDescriptionsHashtable();
				// ClearCurrentData above runs before any of this validation, so
				// realtime_sales_summary is already empty when a later step throws.
				SetupDepartmentDescriptionsHashtable();
				SetupDepartmentsHashtable();
				SetupItemSubdeptHashtable();
				SetupMajorGroupingHashtable();
				SetupSubdepartmentPluMap();

				// The UPC setting must be non-empty and must match a product on file; either
				// failure throws MissingSettingException before the log is read.
				if (Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc == string.Empty)
					throw new MissingSettingException("Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc");

				var product = appDb.Product.Get(Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc);
				if (product == null)
				{
					throw new MissingSettingException(
						string.Format("Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc '{0}' is not on file",
							Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc));
				}

				string standaloneTransactionUpc = product.Upc;
				// DepartmentId is nullable; .Value throws InvalidOperationException when the
				// product has no department.
				short standaloneTransactionDepartment = product.DepartmentId.Value;

				FileInfo currTlog = null;
				// With -f the named file is processed in place; otherwise GetCurrentTlog copies
				// the active log into the temp folder, and that copy is deleted at the end.
				if (ca.CommandLineParser.Params.ContainsKey("f"))
				{
					currTlog = new FileInfo(ca.CommandLineParser.Params["f"]);
				}
				else
				{
					// grab the current tran log
					currTlog = GetCurrentTlog();
				}

				string message = string.Format("Current Tlog: {0} [{1:n0}-bytes]", currTlog.Name, currTlog.Length);
				_log.Info(message);
				// The debug copy is taken before parsing; cleanup only runs after a successful
				// save, so an exception leaves the copy behind in the EAMTRAN folder.
				string debugCopy = SaveDebugCopy(currTlog);

				var tlog = new Tlog(currTlog.FullName, Settings.Shared.StoreNumber);
				tlog.SubdeptDeptHashtable = _subdeptDept;
				tlog.ItemSubdeptHashtable = _itemSubdept;
				tlog.GroupingHashtable = _groupings;
				tlog.SubdepartmentDescriptions = _subdeptDesc;
				tlog.DepartmentDescriptions = _deptDesc;
				tlog.StandaloneTransactionUpc = standaloneTransactionUpc;
				tlog.StandaloneTransactionDepartment = standaloneTransactionDepartment;
				tlog.SubdepartmentPluMap = _subdepartmentPluMap;
				// Each Include*InSales flag is read from the product type with the quoted code and
				// passed to the Tlog unchanged.
				tlog.IncludeDepositInSales = appDb.ProductType.IncludeInSales("1");
				tlog.IncludeDepositReturnInSales = appDb.ProductType.IncludeInSales("3");
				tlog.IncludeMiscInSales = appDb.ProductType.IncludeInSales("4");
				tlog.IncludeMiscReturnInSales = appDb.ProductType.IncludeInSales("5");
				tlog.IncludeStoreCouponInSales = appDb.ProductType.IncludeInSales("7");

				// Load, Parse, Process and the save must run in this order, since each step works
				// on the state the previous one left in the Tlog.
				_log.Info("load");
				tlog.Load();
				_log.Info("parse");		
				tlog.Parse();

				_log.Info("process");
				tlog.Process(null);

				
				_log.Info("save");
				SaveSummariesToDatabase(tlog);


				// Warnings collected by the Tlog are only logged after the summaries are saved;
				// they never stop the run.
				if (tlog.WarningMessages.Count > 0)
				{
					for (int i = 0; i < tlog.WarningMessages.Count; i++)
						_log.Warn(tlog.WarningMessages[i]);
				}

				// done processing, so delete the copied telog; a file named with -f is the
				// operator's and stays
				if (!ca.CommandLineParser.Params.ContainsKey("f"))
					File.Delete(currTlog.FullName);

				// delete debug copy
				CleanupDebugCopy(debugCopy);
				return 0;
			}
		}

		/// <summary>
		/// Returns the path of the timestamped copy, or an empty string when no target directory is
		/// configured. The path is set before File.Copy, so a failed copy still returns it;
		/// File.Delete later does nothing when that file does not exist.
		/// </summary>
		private static string SaveDebugCopy(FileInfo currentTlog)
		{
			string destinationFilepath = string.Empty;
			try
			{
				string dirPath = string.Empty;
				if (Settings.Licensing.StoreType == StoreType.Cnx)
					dirPath = Settings.ChainStore.Cs_TlogPath;
				else
					dirPath = Settings.Shared.Dw_TlogPath;

				if (string.IsNullOrEmpty(dirPath))
				{
					_log.Warn("Unable to determine directory location for debug copy");
					return string.Empty;
				}

				string tranSubdir = Path.Combine(dirPath, "EAMTRAN");
				if (!Directory.Exists(tranSubdir)) Directory.CreateDirectory(tranSubdir);
				// The name is the source file name, a "~", the date as yyyyMMdd, a "~", the time
				// down to milliseconds, then the original extension; copying EAMTRANA.DAT gives
				// EAMTRANA~<date>~<time>.DAT, so repeated runs do not collide.
				destinationFilepath = Path.Combine(tranSubdir, string.Format("{0}~{1:yyyyMMdd~HHmmssfff}{2}",
					Path.GetFileNameWithoutExtension(currentTlog.Name), DateTime.Now, currentTlog.Extension));
				_log.Debug(string.Format("Saving debug copy of {0} to {1}", currentTlog.Name, destinationFilepath));
				File.Copy(currentTlog.FullName, destinationFilepath, true);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}

			return destinationFilepath;
		}

		/// <summary>
		/// Errors are logged and swallowed, so failing to remove the debug copy never changes the
		/// exit code.
		/// </summary>
		private static void CleanupDebugCopy(string debugCopy)
		{
			try
			{
				if (string.IsNullOrEmpty(debugCopy)) return;
				_log.Debug(string.Format("Cleaning up debug copy of EAMTRAN*.DAT [{0}]", debugCopy));
				File.Delete(debugCopy);
			}
			catch (Exception ex)
			{
				_log.Error(ex);
			}
		}

		/// <summary>
		/// Deletes every row of realtime_sales_summary, not just this store's rows, on its own
		/// Store connection outside any transaction; the 900-second timeout allows for a large
		/// table.
		/// </summary>
		private static void ClearCurrentData()
		{
			var profiles = DataController.ConnectionProfile.Connections;
			using (var cn = new SqlConnection(profiles["Store"].ConnectString))
			{
				cn.Open();
				_log.Info("clearing old data");
				using (var q = new SqlCommand("delete from realtime_sales_summary"))
				{
					q.CommandTimeout = 900;
					q.Connection = cn;
					q.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Copies the controller's control file to the temp folder, reads the active checkpoint log
		/// name from it, and then copies that log locally. Falls back to EAMTRANA.DAT when the
		/// control file cannot be copied or holds no matching entry.
		/// </summary>
		private static FileInfo GetCurrentTlog()
		{
			// copy the control file
			int maxRetries = 5;
			int counter = 0;
			RcoFileManager rfm = new RcoFileManager();
			string chkPointFileName = string.Empty;
			string controlFilePath = Path.Combine(Path.GetTempPath(), "EAMCSCF1");
			// Up to five attempts, 20 seconds apart; success sets maxRetries to -1 to leave the
			// loop, and five failures leave it at 0 with an error logged.
			while (maxRetries > 0)
			{
				// counter is still 0 on the second attempt, so the retry message first appears on
				// the third attempt with count 2.
				if (counter > 1)
					_log.Info(string.Format("copying IBM control file...(retry count:{0})", counter));
				rfm.CopyPosFileToIsp("/EAMCSCF1", controlFilePath);

				if (File.Exists(controlFilePath))
				{
					maxRetries = -1;
				}
				else
				{
					maxRetries--;
					counter++;
					if (maxRetries == 0)
					{
						_log.Error("Retry counter execeeded attempts of locating EAMCSCF1 IBM control file");
					}
					_log.Info("retry in 20 seconds...");
					Thread.Sleep(1000 * 20);
				}
			}



			if (File.Exists(controlFilePath))
			{
				_log.Debug(string.Format("reading EAMCSCF1 [{0}]...", controlFilePath));
				// open the control file
				byte[] buffer = File.ReadAllBytes(controlFilePath);
				// Bytes 42 and 43 hold the record count low byte first; for example 3 and 1 give 3
				// + 1 * 256 = 259 records.
				byte recLow = buffer[42];
				byte recHigh = buffer[43];
				int records = recLow + (recHigh * 256);

				// Record i starts at 512 * i + 4 and holds 14 slots of 36 bytes; for i = 2, j = 3
				// the slot starts at 1028 + 72 = 1100. The buffer must reach 512 * records + 481
				// bytes, or indexing throws IndexOutOfRangeException.
				for (int i = 1; i <= records; i++)
				{
					int offset = (512 * i) + 4;
					for (int j = 1; j <= 14; j++)
					{
						// A slot matches when its first two bytes equal the two constants; the
						// next 8 bytes are read as the file name and ".DAT" is appended.
						int thisOffset = offset + ((j - 1) * 36);
						if (buffer[thisOffset] == 0x99 && buffer[thisOffset + 1] == 0x98)
						{
							chkPointFileName = Encoding.Default.GetString(buffer, thisOffset + 2, 8);
							chkPointFileName += ".DAT";
							break; // out of for loop
						}

					}
					// The inner break only leaves the slot loop, so this check stops the record
					// loop at the first match.
					if (chkPointFileName != "")
					{
						break;
					}
				}

				// cleanup 
				File.Delete(controlFilePath);
			}

			// Also reached when the control file never arrived, since chkPointFileName is still
			// empty.
			if (chkPointFileName == "")
			{
				_log.Warn("unable to determine active tranlog via EAMCSCF1, assuming EAMTRANA.DAT");
				chkPointFileName = "EAMTRANA.DAT";
			}

			string ispFilePath = Settings.Store.Pos_Ibm_ControllerTlogPath;
			// Adds a trailing slash when it is missing, so "tlogs" and "tlogs/" both yield
			// "tlogs/EAMTRANA.DAT".
			if (StringUtils.Right(ispFilePath, 1) != "/")
				ispFilePath += "/";
			ispFilePath += chkPointFileName;

			string localFile = Path.Combine(Path.GetTempPath(), chkPointFileName);

			rfm.CopyPosFileToIsp(ispFilePath, localFile);

			return new FileInfo(localFile);
		}

		/// <summary>
		/// Dictionary.Add throws on a repeated subdepartment key, and on a second call in the same
		/// process, because the map is never cleared.
		/// </summary>
		private static void SetupSubdepartmentPluMap()
		{
			_log.Info("loading item subdepartments");
			using (var cn = new SqlConnection(DataController.ConnectionProfile.Connections["Dw"].ConnectString))
			{
				cn.Open();

				// ISNULL turns a null filter into '' so GetString never meets DBNull.
				const string sql = @"select subdepartment_key, ISNULL(department_key_upc_code, '') from subdepartment_dim";
				var q = new SqlCommand(sql, cn);
				using (var rs = q.ExecuteReader(CommandBehavior.Default))
				{
					while (rs.Read())
					{
						var subdept = rs.GetInt32(0);
						var pluFilter = rs.GetString(1).Trim();
						_subdepartmentPluMap.Add(subdept, pluFilter);
					}
				}
			}
		}

		private static void SetupDepartmentDescriptionsHashtable()
		{
			_log.Debug("loading departments");
			using (var cn = new SqlConnection(DataController.ConnectionProfile.Connections["Dw"].ConnectString))
			{
				cn.Open();

				string sql = @"select department_key, department_name from department_dim with (nolock)";

				var q = new SqlCommand(sql, cn);
				// Unlike the item and grouping tables, the description tables are replaced with
				// new instances on each call.
				_deptDesc = new Hashtable();
				using (var rs = q.ExecuteReader(CommandBehavior.Default))
				{
					while (rs.Read())
					{
						// department_key is read as int and narrowed to short; values outside
						// short range wrap silently in the default unchecked context.
						short dept = (short)rs.GetInt32(0);
						var desc = rs.GetString(1);

						_deptDesc.Add(dept, desc);
					}
				}
			}
		}

		private static void SetupSubdepartmentDescriptionsHashtable()
		{
			_log.Debug("loading subdepartments");
			using (var cn = new SqlConnection(DataController.ConnectionProfile.Connections["Dw"].ConnectString))
			{
				cn.Open();

				string sql = @"select subdepartment_key, subdepartment_name from subdepartment_dim with (nolock)";

				var q = new SqlCommand(sql, cn);
				_subdeptDesc = new Hashtable();
				using (var rs = q.ExecuteReader(CommandBehavior.Default))
				{
					while (rs.Read())
					{
						short subdept = (short)rs.GetInt32(0);
						var desc = rs.GetString(1);

						_subdeptDesc.Add(subdept, desc);
					}
				}
			}
		}

		private static void SetupDepartmentsHashtable()
		{
			_log.Debug("setup department hashtable");
			// setup the department hashtable
			using (SqlConnection cn = new SqlConnection(DataController.ConnectionProfile.Connections["Dw"].ConnectString))
			{
				cn.Open();

				string sql = "select subdepartment_key, department_key, subdepartment_name from subdepartment_dim";

				SqlCommand q = new SqlCommand(sql, cn);
				_subdeptDept = new Hashtable();
				using (SqlDataReader rs = q.ExecuteReader(CommandBehavior.Default))
				{
					while (rs.Read())
					{

						int sd = rs.GetInt32(0);
						int d = rs.GetInt32(1);
						string name = rs.GetString(2);
						// The name column is read but only the subdepartment-to-department pair is
						// stored.
						_subdeptDept.Add((short)sd, (short)d);
					}
				}
			}
		}

		private static void SetupItemSubdeptHashtable()
		{
			_log.Debug("setup item subdepartment mapping");
			using (SqlConnection cn = new SqlConnection(DataController.ConnectionProfile.Connections["Store"].ConnectString))
			{
				cn.Open();

				// Rows without a department are excluded in SQL; GetInt16 requires departmentid to
				// be a smallint column, or it throws InvalidCastException.
				string sql = "select upc, departmentid from product with (nolock) where departmentid is not null";

				SqlCommand q = new SqlCommand(sql, cn);
				using (SqlDataReader rs = q.ExecuteReader(CommandBehavior.Default))
				{
					while (rs.Read())
					{
						string upc = rs.GetString(0);
						short subdept = rs.GetInt16(1);
						// Duplicate UPCs are skipped rather than letting Add throw, so the first
						// row returned wins.
						if (!_itemSubdept.ContainsKey(upc))
							_itemSubdept.Add(upc, subdept);
					}
				}
			}
		}

		private static void SetupMajorGroupingHashtable()
		{
			_log.Debug("setup major grouping hashtable");
			using (SqlConnection cn = new SqlConnection(DataController.ConnectionProfile.Connections["Dw"].ConnectString))
			{
				cn.Open();

				string sql = @"
select
	d.department_key,
	d.major_grouping
from
	department_dim d
";

				SqlCommand q = new SqlCommand(sql, cn);
				using (SqlDataReader rs = q.ExecuteReader(CommandBehavior.Default))
				{
					while (rs.Read())
					{
						int dept = rs.GetInt32(0);
						string grouping = rs.GetString(1);
						// GetString throws on a null major_grouping, so every department must have
						// one.
						_groupings.Add((short)dept, grouping);
					}
				}
			}
		}

		/// <summary>
		/// One parameterised insert command is reused for every row. store_key and session_date are
		/// fixed for the whole save, and trans_date and trans_time start at the session time.
		/// </summary>
		private static void SaveSummariesToDatabase(Tlog tlog)
		{
			var profiles = DataController.ConnectionProfile.Connections;
			using (var cn = new SqlConnection(profiles["Store"].ConnectString))
			{
				cn.Open();
				var sessionDate = DateTime.Now;
				var cmd = cn.CreateCommand();
				cmd.CommandTimeout = 300;
				cmd.CommandText = "insert into realtime_sales_summary (store_key, record_type, record_key, trans_date, trans_time, record_description, parent_record_key, sort_key, sales_dollar_amount, customer_count, item_count, session_date) values (@store_key, @record_type, @record_key, @trans_date, @trans_time, @record_description, @parent_record_key, @sort_key, @sales_dollar_amount, @customer_count, @item_count, @session_date)";

				cmd.Parameters.Add("@record_type", SqlDbType.Char);
				cmd.Parameters.Add("@record_key", SqlDbType.Char);
				cmd.Parameters.Add("@trans_date", SqlDbType.DateTime);
				cmd.Parameters.Add("@trans_time", SqlDbType.DateTime);
				cmd.Parameters.Add("@record_description", SqlDbType.Char);
				cmd.Parameters.Add("@parent_record_key", SqlDbType.Char);
				cmd.Parameters.Add("@sort_key", SqlDbType.Int);
				cmd.Parameters.Add("@sales_dollar_amount", SqlDbType.Decimal);
				cmd.Parameters.Add("@customer_count", SqlDbType.Decimal);
				cmd.Parameters.Add("@item_count", SqlDbType.Decimal);
				cmd.Parameters.AddWithValue("@session_date", sessionDate);
				cmd.Parameters.AddWithValue("@store_key", Settings.Shared.StoreNumber);
				cmd.Parameters["@trans_date"].Value = sessionDate.Date;
				cmd.Parameters["@trans_time"].Value = sessionDate;

				// An empty log still writes a single zeroed "G" row keyed "Food", so readers
				// always find at least one row after the table was cleared.
				if (tlog.SubdepartmentSummary.Count == 0)
				{
					_log.Info("no sales recorded in current tlog");

					cmd.Parameters["@record_type"].Value = "G";
					cmd.Parameters["@record_key"].Value = "Food";
					cmd.Parameters["@record_description"].Value = "Food";
					cmd.Parameters["@parent_record_key"].Value = 0;
					cmd.Parameters["@sort_key"].Value = 0;
					cmd.Parameters["@sales_dollar_amount"].Value = 0;
					cmd.Parameters["@customer_count"].Value = 0;
					cmd.Parameters["@item_count"].Value = 0;
					cmd.ExecuteNonQuery();
				}
				else
				{
					_log.Info(string.Format("saving {0:n0} subdept summary rows", tlog.SubdepartmentSummary.Count));
					SaveHashtableToDatabase(tlog.SubdepartmentSummary, cmd);

					_log.Info(string.Format("saving {0:n0} dept summary rows", tlog.DepartmentSummary.Count));
					SaveHashtableToDatabase(tlog.DepartmentSummary, cmd);

					_log.Info(string.Format("saving {0:n0} major group summary rows", tlog.MajorGroupingSummary.Count));
					SaveHashtableToDatabase(tlog.MajorGroupingSummary, cmd);

					// The store summary is a single object, so it is wrapped in a one-entry table
					// to reuse SaveHashtableToDatabase; the "key" string only satisfies that
					// method's string cast.
					Hashtable temp = new Hashtable();
					temp.Add("key", tlog.StoreSummary);
					SaveHashtableToDatabase(temp, cmd);

					_log.Info(string.Format("saving {0:n0} item summary rows", tlog.Items.Count));
					// items
					int progressCounter = 0;
					// Items are saved last because each item overwrites the shared trans_date and
					// trans_time parameters with its own time, and nothing resets them afterwards.
					foreach (string upc in tlog.Items.Keys)
					{
						progressCounter++;
						// Progress is logged on every hundredth row, so 250 items log at 100 and
						// 200 only.
						if (progressCounter % 100 == 0)
							_log.Info(string.Format("{0:n0} item sales row saved", progressCounter));

						TlogItemSummary item = (TlogItemSummary)tlog.Items[upc];
						cmd.Parameters["@record_type"].Value = "I";
						cmd.Parameters["@record_key"].Value = StringUtils.ExpandUpc(item.ItemCode);
						cmd.Parameters["@record_description"].Value = "";
						cmd.Parameters["@parent_record_key"].Value = 0;
						cmd.Parameters["@sort_key"].Value = 0;
						cmd.Parameters["@sales_dollar_amount"].Value = item.SalesDollars;
						cmd.Parameters["@customer_count"].Value = 0;
						cmd.Parameters["@item_count"].Value = item.SalesQuantity;
						cmd.Parameters["@trans_date"].Value = item.TransDate.Date;
						cmd.Parameters["@trans_time"].Value = item.TransDate;
						cmd.ExecuteNonQuery();
					}
				}
			}
		}

		/// <summary>
		/// Every key must be a string and every value a GroupSummary, or the casts throw
		/// InvalidCastException; the date, time, store and session parameters keep whatever values
		/// the caller last set.
		/// </summary>
		private static void SaveHashtableToDatabase(Hashtable hashtable, SqlCommand query)
		{
			foreach (string key in hashtable.Keys)
			{
				GroupSummary rec = (GroupSummary)hashtable[key];
				query.Parameters["@record_type"].Value = rec.RecordType;
				query.Parameters["@record_key"].Value = rec.RecordKey;
				query.Parameters["@record_description"].Value = rec.RecordDescription;
				query.Parameters["@parent_record_key"].Value = rec.ParentRecordKey;
				query.Parameters["@sort_key"].Value = rec.SortKey;
				query.Parameters["@sales_dollar_amount"].Value = rec.SalesDollarAmount;
				query.Parameters["@customer_count"].Value = rec.CustomerCount;
				query.Parameters["@item_count"].Value = rec.ItemCount;
				query.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Runs the cost update procedure inside the caller's transaction. Only exactly zero
		/// affected rows is logged as an error; nothing is thrown, and -1 from a procedure running
		/// with NOCOUNT passes silently.
		/// </summary>
		private static void HandleCosts(SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			// handle costs
			_log.Info("   update costs on daily_sales_fact");
			SqlCommand costq = cn.CreateCommand();
			costq.CommandTimeout = 300;
			costq.Transaction = tx;
			costq.CommandText = "s3_dw_update_tlog_costs";
			costq.CommandType = CommandType.StoredProcedure;
			costq.Parameters.AddWithValue("@tlogFileKey", tlogFileKey);
			int numRet = costq.ExecuteNonQuery();

			// make sure we did updates
			if (numRet == 0)
				_log.Info("    ** ERROR: no costs were updated **");
		}

		/// <summary>
		/// Truncates the temp table, inserts each subdepartment's item count as type "I" and
		/// customer count as type "C", then calls the rollup procedure, all within tx.
		/// </summary>
		private static void HandleSubDepartmentRollup(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			// handle subdepartment count summaries (item and customer)
			_log.Info("   truncate temp_subdepartment_count");
			var q = cn.CreateCommand();
			q.CommandTimeout = 300;
			q.Transaction = tx;
			// The temp table is emptied first so counts from an earlier log are not rolled up
			// again.
			q.CommandText = "truncate table temp_subdepartment_count";
			q.ExecuteNonQuery();
			q = cn.CreateCommand();
			q.Transaction = tx;
			q.CommandText = @"
									insert into temp_subdepartment_count 
										(subdepartment_key, count_type, count_value)
										values (@sd, @ct, @cv)";
			q.Parameters.Add("@sd", SqlDbType.SmallInt);
			q.Parameters.Add("@ct", SqlDbType.Char);
			q.Parameters.Add("@cv", SqlDbType.Int);

			// The insert command sets no timeout, so it uses the 30-second default per row.
			foreach (short key in tlog.SubDepartmentItemCounts.Keys)
			{
				// Unboxing requires the stored item counts to be boxed doubles and the customer
				// counts boxed ints; any other boxed type throws InvalidCastException.
				double val = (double)tlog.SubDepartmentItemCounts[key];
				q.Parameters["@sd"].Value = key;
				q.Parameters["@ct"].Value = "I";
				q.Parameters["@cv"].Value = val;
				q.ExecuteNonQuery();
			}

			foreach (short key in tlog.SubDepartmentCustomerCounts.Keys)
			{
				int val = (int)tlog.SubDepartmentCustomerCounts[key];
				q.Parameters["@sd"].Value = key;
				q.Parameters["@ct"].Value = "C";
				q.Parameters["@cv"].Value = val;
				q.ExecuteNonQuery();
			}

			// rollup the subdepartment totals in the temp table
			_log.Info("   roll up subdept totals");
			q = cn.CreateCommand();
			q.CommandTimeout = 300;
			q.Transaction = tx;
			q.CommandText = "s3_dw_rollup_subdept";
			q.CommandType = CommandType.StoredProcedure;
			q.Parameters.Add("@tlog_file_key", SqlDbType.Int);
			q.Parameters["@tlog_file_key"].Value = tlogFileKey;
			q.ExecuteNonQuery();
		}

		private static void HandleDepartmentRollup(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			//handle department count summaries (item and customer)
			_log.Info("   truncate temp_department_count");
			var q = cn.CreateCommand();
			q.CommandTimeout = 300;
			q.Transaction = tx;
			q.CommandText = "truncate table temp_department_count";
			q.ExecuteNonQuery();
			q = cn.CreateCommand();
			q.Transaction = tx;
			q.CommandText = @"
									insert into temp_department_count 
										(department_key, count_type, count_value)
										values (@sd, @ct, @cv)";
			q.Parameters.Add("@sd", SqlDbType.SmallInt);
			q.Parameters.Add("@ct", SqlDbType.Char);
			q.Parameters.Add("@cv", SqlDbType.Int);

			foreach (short key in tlog.DepartmentItemCounts.Keys)
			{
				double val = (double)tlog.DepartmentItemCounts[key];
				q.Parameters["@sd"].Value = key;
				q.Parameters["@ct"].Value = "I";
				q.Parameters["@cv"].Value = val;
				q.ExecuteNonQuery();
			}

			foreach (short key in tlog.DepartmentCustomerCounts.Keys)
			{
				int val = (int)tlog.DepartmentCustomerCounts[key];
				q.Parameters["@sd"].Value = key;
				q.Parameters["@ct"].Value = "C";
				q.Parameters["@cv"].Value = val;
				q.ExecuteNonQuery();
			}

			// rollup the department totals in the temp table
			_log.Info("   roll up dept totals");
			q = cn.CreateCommand();
			q.CommandTimeout = 300;
			q.Transaction = tx;
			q.CommandText = "s3_dw_rollup_dept";
			q.CommandType = CommandType.StoredProcedure;
			q.Parameters.Add("@tlog_file_key", SqlDbType.Int);
			q.Parameters["@tlog_file_key"].Value = tlogFileKey;
			q.ExecuteNonQuery();
		}

		/// <summary>
		/// Same sequence again, keyed by major grouping strings instead of short keys.
		/// </summary>
		private static void HandleGroupingsRollup(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			//now handle major groupings count summaries (item and customer)
			_log.Info("   truncate temp_group_count");
			var q = cn.CreateCommand();
			q.CommandTimeout = 300;
			q.Transaction = tx;
			q.CommandText = "truncate table temp_group_count";
			q.ExecuteNonQuery();
			q = cn.CreateCommand();
			q.Transaction = tx;
			q.CommandText = @"
									insert into temp_group_count 
										(major_grouping, count_type, count_value)
										values (@mg, @ct, @cv)";
			q.Parameters.Add("@mg", SqlDbType.Char);
			q.Parameters.Add("@ct", SqlDbType.Char);
			q.Parameters.Add("@cv", SqlDbType.Int);

			foreach (string key in tlog.GroupItemCounts.Keys)
			{
				double val = (double)tlog.GroupItemCounts[key];
				q.Parameters["@mg"].Value = key;
				q.Parameters["@ct"].Value = "I";
				q.Parameters["@cv"].Value = val;
				q.ExecuteNonQuery();
			}

			foreach (string key in tlog.GroupCustomerCounts.Keys)
			{
				int val = (int)tlog.GroupCustomerCounts[key];
				q.Parameters["@mg"].Value = key;
				q.Parameters["@ct"].Value = "C";
				q.Parameters["@cv"].Value = val;
				q.ExecuteNonQuery();
			}

			// rollup the totals down to the grouping level
			_log.Info("   roll up dept totals");
			q = cn.CreateCommand();
			q.CommandTimeout = 300;
			q.Transaction = tx;
			q.CommandText = "s3_dw_rollup_group";
			q.CommandType = CommandType.StoredProcedure;
			// This procedure's parameter is named @tlogFileKey, while the department and
			// subdepartment procedures take @tlog_file_key; each name must match its own
			// procedure.
			q.Parameters.Add("@tlogFileKey", SqlDbType.Int);
			q.Parameters["@tlogFileKey"].Value = tlogFileKey;
			q.ExecuteNonQuery();
		}

		/// <summary>
		/// Inserts one store-level row per log file inside the caller's transaction, taking the
		/// totals straight from the processed Tlog.
		/// </summary>
		private static void HandleTotalStoreRollup(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogDateKey, int tlogFileKey, int storeKey)
		{
			//handle counts at the store level
			var q = cn.CreateCommand();
			q.Transaction = tx;
			q.CommandText = @"
									insert into daily_total_store_counts 
										(tlog_date_key, store_key, tlog_file_key, customer_count, item_count)
										values (@p1, @p2, @p3, @p4, @p5)";
			q.Parameters.Add("@p1", SqlDbType.Int);
			q.Parameters.Add("@p2", SqlDbType.Int);
			q.Parameters.Add("@p3", SqlDbType.Int);
			q.Parameters.Add("@p4", SqlDbType.Int);
			q.Parameters.Add("@p5", SqlDbType.Int);

			q.Parameters["@p1"].Value = tlogDateKey;
			q.Parameters["@p2"].Value = storeKey;
			q.Parameters["@p3"].Value = tlogFileKey;
			q.Parameters["@p4"].Value = tlog.TotalStoreCustomerCount;
			q.Parameters["@p5"].Value = tlog.TotalStoreItemCount;
			q.ExecuteNonQuery();
		}
	}
}
