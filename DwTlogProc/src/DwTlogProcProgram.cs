/*
 * Loads transaction log files (*.tlg) from a configured folder into a SQL Server data warehouse
 * and mails a report of the run. DoWork checks the settings and that today's warehouse load has
 * run, builds four lookup caches once, and then hands each file, in sorted order, to ProcessTlog.
 * ProcessTlog works out the store and the sales date from the file name and timestamp, and parses
 * the file with Tlog. It then writes staging, fact and rollup rows inside one SQL transaction and
 * zips the file into the archive folder. Every step appends to the shared static _emailBody and
 * _emailSubject, which SendEmail sends at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Text;

using NLog;
using Dapper;

using CydeRex.Biz;
using CydeRex.Common;
using CydeRex.Dw.Biz;
using CydeRex.Pos.Ibm4690;
using CydeRex.Dw.Dal.DatabaseSpecific;
using CydeRex.Dw.Dal.EntityClasses;
using CydeRex.Shared.Biz;
using CydeRex.Shared.Dal.EntityClasses;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using CTS.Common;
using Utils = CydeRex.Dw.Biz.Utils;



namespace CydeRex.Shared
{
	/// <summary>
	/// All state is static and lasts for one run. The caches and settings fields are filled by
	/// DoWork before any file is processed, so ProcessTlog depends on DoWork having run first.
	/// </summary>
	class DwTlogProcProgram
	{
		/// <summary>
		/// Returns 0 when the run finishes, even if some files failed, because failures show only
		/// in the email subject count. Returns -1 when the mutex cannot be taken, when the
		/// warehouse load check fails, or when an exception escapes DoWork.
		/// </summary>
		static int Main(string[] args)
		{
			using (ConsoleApp ca = new ConsoleApp(args))
			{
				try
				{
                    // A second instance returns -1 here, before it touches any folder or database.
                    if (!ca.AcquireMutex())
                        return -1;

					if (ca.CommandLineParser.Params.ContainsKey("?"))
					{
						Console.WriteLine("USAGE: DwTlogProc [-fix SSSSJJJX.TLG -date YYYYMMDD] [-ignore terminal:trans[,terminal:trans]");
						return 0;
					}

					return DoWork(ca);
				}
				catch (Exception e)
				{
					ca.HandleException(e);
					return -1;
				}
			}
		}

		/// <summary>
		/// The order matters. Settings and folders are checked first, then the
		/// standalone-transaction product, then the warehouse load check, and only then are files
		/// listed and caches loaded. An exception thrown directly here, such as a duplicate key
		/// while a cache loads, reaches Main's catch and ends the run with no email. Failures
		/// inside a single file are caught in ProcessTlog instead.
		/// </summary>
		private static int DoWork(ConsoleApp ca)
		{
			DateTime startTime = DateTime.Now;

            // Every raw SqlConnection in this class appends an Application Name to this string, so
            // it must be set before any helper that opens a connection.
            _dwConnectString = CTS.Data.DataController.ConnectionProfile.Connections["Dw"].ConnectString;

			string tlogStartDateString =  Settings.Shared.Dw_TlogStartDate;
			if (tlogStartDateString == string.Empty)
				throw new MissingSettingException("Settings.Shared.Dw_TlogStartDate");

			_tlogProcessFolder = Settings.Shared.Dw_TlogPath;
			if (_tlogProcessFolder == string.Empty)
				throw new MissingSettingException("Settings.Shared.Dw_TlogPath");

			DirectoryInfo d = new DirectoryInfo(_tlogProcessFolder);
			if (!d.Exists)
				throw new DirectoryNotFoundException(string.Format("Settings.Shared.Dw_TlogPath '{0}' not found", _tlogProcessFolder));

			// The archive folder sits inside the process folder. DirSearch lists only the top
			// folder, so archived zips are never picked up as input.
			_tlogArchiveFolder = System.IO.Path.Combine(_tlogProcessFolder, "archive");

			if (!System.IO.Directory.Exists(_tlogArchiveFolder))
			{
				System.IO.Directory.CreateDirectory(_tlogArchiveFolder);
				_log.Info(string.Format("Created directory '{0}'", _tlogArchiveFolder));
			}

			if (Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc == string.Empty)
				throw new CydeRex.Common.MissingSettingException("Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc");

			// The configured UPC must match a product. Its UPC and department are kept in static
			// fields and given to every Tlog as the standalone-transaction item.
			ProductService ps = new ProductService();
			ProductEntity pe = ps.GetProductByUpc(CydeRex.Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc);
			if (pe.IsNew)
				throw new CydeRex.Common.MissingSettingException(string.Format("Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc '{0}' is not on file", CydeRex.Settings.Shared.Dw_IbmTlogStandaloneTransactionUpc));

			_standalonePosTransactionUpc = pe.Upc;
			_standalonePosTransactionDepartment = pe.DepartmentId;

			// When the load check fails, VerifyDwLoadedToday has already filled in the subject and
			// body, so the email goes out and no file is touched.
			if (!VerifyDwLoadedToday())
			{
				SendEmail();
				return -1;
			}

			List<string> files = null;
			// With -fix, only the named file, joined onto the process folder, is queued, whether
			// or not it exists. ProcessTlog then reports a missing file as a FileNotFoundException
			// in the email.
			if (!ca.CommandLineParser.Params.ContainsKey("fix"))
			{  // this is a kludge right now to fix tlogs that failed to import
				files = GetFilesToProcess("*.tlg");
			}
			else  // fix specified tlog
			{
				string file = ca.CommandLineParser["fix"];
				file = Path.Combine(_tlogProcessFolder, file);
				files = new List<string>();
				files.Add(file);
			}

			// An empty folder ends the run with 0 and sends no email.
			if (files.Count == 0)
			{
				_log.Info("No files to process");
				return 0;
			}

			//sorting because it was commonly not loading tlogs in-order
			files.Sort();  

			// These caches are loaded once per run and passed by reference to every Tlog.
			// Catalogue changes made during the run are therefore not seen until the next run.
			SetupDepartmentsHashtable();
			SetupSubdepartmentPluMap();
			SetupItemSubdeptHashtable();
			SetupGroupingsHashtable();

			string msg = string.Format("{0:n0} tlog(s) to process", files.Count);
			_log.Info(msg);

			_emailBody.Add(msg);
			_emailBody.Add("");

			int filesProcessed = 0;
			// A file that fails stays in the process folder, because only loaded files and files
			// skipped by date are archived. The next run tries it again.
			foreach (string file in files)
			{
				bool fileProcessed = ProcessTlog(file, ca);

				if (!fileProcessed)
				{
					continue;
				}

				filesProcessed++;

				// reduce memory usage so we don't generate tons of page faults
				GC.WaitForPendingFinalizers();
				GC.Collect();
			}

			// For example, three of four files loaded with -fix gives "3/4 tlogs processed OK
			// (Params:  -fix <name>)". With -ignore alone the subject still gets an empty
			// "(Params: )" suffix, because only -fix and -date are listed.
			_emailSubject = string.Format("{0:n0}/{1:n0} tlogs processed OK", filesProcessed, files.Count);
			if (ca.CommandLineParser.Params.Count > 0)
			{
				_emailSubject += "  (Params: ";
				if (ca.CommandLineParser.Params.ContainsKey("fix"))
					_emailSubject += " -fix " + ca.CommandLineParser["fix"];
				if (ca.CommandLineParser.Params.ContainsKey("date"))
					_emailSubject += " -date " + ca.CommandLineParser["date"];
				_emailSubject += ")";
			}

			DateTime endTime = DateTime.Now;

			TimeSpan totalTime = endTime.Subtract(startTime);
			// Hours, minutes and seconds are each padded to two digits, so 1 h 5 min 9 s prints as
			// 01:05:09.
			string allDoneMsg = string.Format("\r\nAll Done.  {0} files processed in {1:00}:{2:00}:{3:00}",
										   filesProcessed, totalTime.Hours, totalTime.Minutes, totalTime.Seconds);
			_emailBody.Add(allDoneMsg);
			_log.Info(allDoneMsg);

			SendEmail();

			return 0;
		}

		/// <summary>
		/// Makes sure the member table daily_sales_fact_&lt;year&gt; exists and that the
		/// daily_sales_fact view includes it. It uses its own connection, outside the per-file
		/// transaction, so a created table and an altered view remain even if that file's load
		/// later rolls back.
		/// </summary>
		static void CreateDailySalesFactIfNeeded(int year)
		{
			using (SqlConnection cn = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-4"))
			{
				cn.Open();

				bool yearTableMissing = false;
				// Any SqlException from this probe, not only a missing table, is taken to mean the
				// table must be created.
				try
				{
					cn.Execute(string.Format("select count(*) from daily_sales_fact_{0:g0}", year));
				}
				catch (SqlException)
				{
					yearTableMissing = true;
				}

				if (yearTableMissing)
				{
					_log.Info("create daily_sales_fact_{0:####}", year);

					//need to create table for new year
					string yrSql = GetDailySalesFactTableSql(year);
					cn.Execute(yrSql);

					_log.Info("modify view daily_sales_fact to include {0:####}", year);

					//modify daily_sales_fact to include new year
					string dsfSql = GetDailySalesFactViewSql(year);
					// The rebuilt view names every year table from 1995 up to this year, so each
					// of those tables must already exist for ALTER VIEW to succeed.
					cn.Execute(dsfSql);
				}
			}
		}

		/// <summary>
		/// creates the daily_sales_fact view to include union-alls to child tables based on year
		/// </summary>
		/// <param name="year"></param>
		/// <returns></returns>
		static string GetDailySalesFactViewSql(int year)
		{
			// The placeholder is filled with string.Replace, not string.Format, so the doubled
			// braces are literal marker text.
			string dsfView = @"ALTER VIEW [dbo].[daily_sales_fact] AS

SELECT 
	* 
FROM 
	daily_sales_fact_1995
{{years}}";
			StringBuilder years = new StringBuilder();
			// Example: year 1998 appends three UNION ALL lines, for 1996, 1997 and 1998. A year
			// below 1996 leaves the view reading only the 1995 table.
			for (int y=1996; y<=year; y++)
				years.AppendLine(string.Format("	UNION ALL SELECT * FROM daily_sales_fact_{0:####}", y));

			return dsfView.Replace("{{years}}", years.ToString());
		}

		/// <summary>
		/// Builds the CREATE TABLE script for one year's member table, with the same columns, key
		/// and foreign keys for every year. The CHECK constraint keeps trans_date_key between Y0101
		/// and Y1231 for year Y. SQL Server relies on this kind of constraint to route rows
		/// inserted through the union view to the right year table.
		/// </summary>
		static string GetDailySalesFactTableSql(int year)
		{
			string t = @"CREATE TABLE [dbo].[daily_sales_fact_{{year}}](
	[trans_date_key] [int] NOT NULL,
	[product_key] [int] NOT NULL,
	[store_key] [smallint] NOT NULL,
	[tlog_file_key] [int] NOT NULL,
	[sales_quantity] [decimal](9, 2) NOT NULL,
	[sales_dollar_amount] [decimal](9, 2) NOT NULL,
	[cost_dollar_amount] [decimal](9, 2) NOT NULL,
	[assumed_cost_flag] [tinyint] NOT NULL,
	[pricing_bucket_key] [smallint] NULL,
	[regular_retail_unit_price] [smallmoney] NULL,
	[base_unit_cost] [smallmoney] NULL,
	[promoted_unit_cost] [smallmoney] NULL,
	[markdown_dollar_amount] [decimal](9, 2) NULL,
 CONSTRAINT [PK_daily_sales_fact_{{year}}] PRIMARY KEY CLUSTERED 
(
	[trans_date_key] ASC,
	[product_key] ASC,
	[store_key] ASC,
	[tlog_file_key] ASC
)WITH (PAD_INDEX  = OFF, STATISTICS_NORECOMPUTE  = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS  = ON, ALLOW_PAGE_LOCKS  = ON) ON [PRIMARY]
) ON [PRIMARY]

ALTER TABLE [dbo].[daily_sales_fact_{{year}}]  WITH CHECK ADD  CONSTRAINT [FK_daily_sales_fact_{{year}}_product_dim] FOREIGN KEY([product_key])
REFERENCES [dbo].[product_dim] ([product_key])

ALTER TABLE [dbo].[daily_sales_fact_{{year}}] CHECK CONSTRAINT [FK_daily_sales_fact_{{year}}_product_dim]

ALTER TABLE [dbo].[daily_sales_fact_{{year}}]  WITH CHECK ADD  CONSTRAINT [FK_daily_sales_fact_{{year}}_store_dim] FOREIGN KEY([store_key])
REFERENCES [dbo].[store_dim] ([store_key])

ALTER TABLE [dbo].[daily_sales_fact_{{year}}] CHECK CONSTRAINT [FK_daily_sales_fact_{{year}}_store_dim]

ALTER TABLE [dbo].[daily_sales_fact_{{year}}]  WITH CHECK ADD  CONSTRAINT [FK_daily_sales_fact_{{year}}_tlog_date_dim] FOREIGN KEY([trans_date_key])
REFERENCES [dbo].[date_dim] ([date_key])

ALTER TABLE [dbo].[daily_sales_fact_{{year}}] CHECK CONSTRAINT [FK_daily_sales_fact_{{year}}_tlog_date_dim]

ALTER TABLE [dbo].[daily_sales_fact_{{year}}]  WITH CHECK ADD  CONSTRAINT [CK_daily_sales_fact_{{year}}] CHECK  (([trans_date_key]>=({{year}}0101) AND [trans_date_key]<=({{year}}1231)))

ALTER TABLE [dbo].[daily_sales_fact_{{year}}] CHECK CONSTRAINT [CK_daily_sales_fact_{{year}}]
";
			// The g0 format writes the year as plain digits with no separators. So 2031 becomes
			// "2031" in table and constraint names and yields 20310101 and 20311231 as the CHECK
			// bounds.
			return t.Replace("{{year}}", string.Format("{0:g0}", year));
		}

		/// <summary>
		/// Returns true when the file was loaded, or skipped as older than Dw_TlogStartDate, and
		/// archives it in both cases. Returns false after any exception, which is logged and added
		/// to the email, and the file is left in place. The name must begin with a four-digit store
		/// number and a three-digit day of year, as in SSSSJJJX.TLG, or int.Parse throws.
		/// </summary>
		static bool ProcessTlog(string file, ConsoleApp ca)
		{
			DataAccessAdapter da = null;
			bool processedOk = false;
			bool loadThisFile = false;
			try
			{
				if (!System.IO.File.Exists(file))
					throw new FileNotFoundException(file);

				FileInfo fi = new FileInfo(file);

				// Example: 0123045A.TLG gives store key 123, which must have a store_dim row.
				int storeKey = int.Parse(fi.Name.Substring(0, 4));

				_emailBody.Add("===========================================================");
				_emailBody.Add(fi.FullName);
				_emailBody.Add("===========================================================");

				// Manual mode needs both -fix and -date. With -fix alone, the date still comes
				// from the name and the timestamp.
				if (ca.CommandLineParser.Params.ContainsKey("fix") &&
					 ca.CommandLineParser.Params.ContainsKey("date"))
				{
					loadThisFile = true;
					_emailBody.Add(string.Format("\r\nWARNING: fix params specified: -fix {0} -date {1}\r\n", ca.CommandLineParser["fix"], ca.CommandLineParser["date"]));
				}

				if (ca.CommandLineParser.Params.ContainsKey("ignore"))
				{
					_emailBody.Add(string.Format("\r\n:WARNING: ignoring transactions: {0}", ca.CommandLineParser["ignore"]));
				}

				// The adapter is used only for entity lookups and the tlog history row. The fact
				// and rollup writes below go through a separate SqlConnection and transaction.
				da = Utils.NewAdapter();
				StoreDimEntity store = new StoreDimEntity(Convert.ToInt16(storeKey));

				if (!da.FetchEntity(store))
					throw new Exception(string.Format("store_dim row not found for store {0})", storeKey));

				// TlogSalesDateOffset
				// 1 = past midnight
				// 0 = before midnight
				// -1 = before noon

				string warning = string.Empty;
				// Because past midnight stores have an open/close move across midnight
				//   the file timestamp for these stores is wrong and should be ignored.
				//  See item 3.2 in Tlog Processing Workflow doc.
				if (!loadThisFile)
				{
					// Only offsets 0 and -1 get a window check, so past-midnight stores (offset 1)
					// never raise a timestamp warning. Only the time of day is compared; the date
					// part of the settings is ignored.
					if (store.TlogSalesDateOffset == 0)
					{
						// before midnight close stores should have a closing timestmp of approximately 9:00 PM
						if ((fi.LastWriteTime.TimeOfDay < Settings.Shared.Dw_StoreClose_BeforeMidnightStartTime.TimeOfDay ||
							 fi.LastWriteTime.TimeOfDay > Settings.Shared.Dw_StoreClose_BeforeMidnightEndTime.TimeOfDay))
						{
							warning = string.Format("*** WARNING*** Tlog file '{0}' has abnormal timestamp '{1:yyyy/MM/dd hh:mm:ss tt}' not within limits for before-midnight store close ({2:hh:mm:ss tt}-{3:hh:mm:ss tt})",
													fi.FullName, fi.LastWriteTime, Settings.Shared.Dw_StoreClose_BeforeMidnightStartTime, Settings.Shared.Dw_StoreClose_BeforeMidnightEndTime);
							_emailBody.Add(warning);
						}
					}
					else if (store.TlogSalesDateOffset == -1)
					{
						// morning close stores should have a closing timestmp of approximately 2:00 PM
						if ((fi.LastWriteTime.TimeOfDay < Settings.Shared.Dw_StoreClose_AfterMidnightStartTime.TimeOfDay ||
								fi.LastWriteTime.TimeOfDay > Settings.Shared.Dw_StoreClose_AfterMidnightEndTime.TimeOfDay))
						{
							warning = string.Format("*** WARNING*** Tlog file '{0}' has abnormal timestamp '{1:yyyy/MM/dd hh:mm:ss tt}' not within limits for after-midnight store close ({2:hh:mm:ss tt}-{3:hh:mm:ss tt}).",
													fi.FullName, fi.LastWriteTime, Settings.Shared.Dw_StoreClose_AfterMidnightStartTime, Settings.Shared.Dw_StoreClose_AfterMidnightEndTime);
							_emailBody.Add(warning);
						}
					}
				}

				// tlog_file_date (file name) contains Julian date
				int julianDate = int.Parse(fi.Name.Substring(4, 3));
				julianDate--;  //because of how DateTime.DayOfYear works
				// The year comes from the file's last write time, less one when the day in the name
				// is later in the year than that write: a file written in early January for a
				// late-December day belongs to the year before.
				int year = fi.LastWriteTime.Year;
				if (julianDate >= fi.LastWriteTime.DayOfYear)
					year--;
				string fileYear = year.ToString("0000");
				// Worked example: a name day of 365 becomes 364. For a file written on day 3 of
				// year Y, 364 >= 3 moves it to Y-1, and 1 January of Y-1 plus 364 days is the
				// 365th day of that year, before the store offset is added. A name day equal to
				// the write day stays in the write year, but a name day one greater moves back a
				// year.
				DateTime first = DateTime.Parse("1/1/" + fileYear);
				// TlogSalesDateOffset shifts the date by the store's close pattern: +1 for
				// past-midnight stores, 0 for before-midnight, -1 for before-noon.
				DateTime salesDate = first.AddDays(julianDate + store.TlogSalesDateOffset);

				// Only before-midnight stores step back a day on an out-of-window timestamp, and
				// only for a close written in the morning, after midnight, which would otherwise be
				// dated the following day. An early close in the afternoon keeps its day.
				if (store.TlogSalesDateOffset == 0 && warning != string.Empty && fi.LastWriteTime.Hour < 12)
					salesDate = salesDate.AddDays(-1);

				if (warning != string.Empty)
					_emailBody.Add(string.Format("*** WARNING*** Using date '{0:MM/dd/yyyy} for {1}", salesDate, fi.Name));

				if (warning != string.Empty)
					_emailBody.Add("");

				// In normal mode the derived sales date must exist in date_dim. Its key becomes
				// the history row's TlogDateKey and the date key of the store totals row.
				DateDimEntity dateDimEntity = new DateDimEntity();
				if (!loadThisFile)
				{
					dateDimEntity.CalendarDate = salesDate;
					bool dateDimExists = da.FetchEntityUsingUniqueConstraint(dateDimEntity, dateDimEntity.ConstructFilterForUCCalendarDate());
					if (!dateDimExists)
						throw new Exception(string.Format("Row not found in DateDimension ({0})", salesDate));
				}
				else  // manual fix mode - override the  processing date
				{
					// The -date value is parsed as an integer date_dim key (YYYYMMDD, per the
					// usage text). The sales date is taken from that row and replaces the one
					// derived above.
					int date = int.Parse(ca.CommandLineParser["date"]);
					dateDimEntity = new DateDimEntity(date);
					if (!da.FetchEntity(dateDimEntity))
						throw new Exception(string.Format("date_dim row not found ({0})", date));

					salesDate = dateDimEntity.CalendarDate;
				}


				// this section of code just provides info about where the tlogs are to be loaded
				// only applies when tlog experimentation...
				DateTime tlogStartDate = DateTime.Parse(CydeRex.Settings.Shared.Dw_TlogStartDate);

				// Files dated before the start date are archived without loading and count as
				// processed.
				if (dateDimEntity.CalendarDate < tlogStartDate )
				{
					_emailBody.Add(string.Format("Skipping file {0} for date {1:yyyy-MM-dd} because it is earlier than configuration setting 'Settings.Shared.Dw_TlogStartDate' of {2:yyyy-MM-dd}",
													fi.Name, salesDate, tlogStartDate));
					ZipToArchive(fi);
					return true;
				}

				// dynamically create the year-based partition table if it does not exist
				CreateDailySalesFactIfNeeded(salesDate.Year);

				// The year table was ensured just above, so the fact insert through the view has a
				// target. This time is recorded as the history row's start time.
				DateTime processStart = DateTime.Now;

				da.OpenConnection();

				// Files are matched by name plus the year of their last write, so the same name
				// written in a different year counts as a new file.
				TlogHistoryEntity tlogHist = new TlogHistoryEntity();
				tlogHist.FileName = fi.Name;
				tlogHist.CalendarYear = fi.LastWriteTime.Year;

				if (da.FetchEntityUsingUniqueConstraint(tlogHist, tlogHist.ConstructFilterForUCFileNameCalendarYear()))
				{
					_log.Info(string.Format("{0} was previously processed on {1}", fi.Name, tlogHist.ProcessStartTime));

					// The clear runs on its own connection and finishes before the new load's
					// transaction begins. If the reload then fails, this file's earlier rows are
					// already gone. CommandTimeout 0 removes the time limit.
					using (SqlConnection cnClear = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-5"))
					{
						_log.Warn(string.Format("clearing tlog_file_key {0} before reload", tlogHist.TlogFileKey));
						_emailBody.Add(string.Format("***** RE-PROCESSING TLOG {0}", fi.Name));
						_emailBody.Add("");

						cnClear.Open();
						SqlCommand cmdClear = cnClear.CreateCommand();
						cmdClear.CommandTimeout = 0;
						cmdClear.CommandText = "s3_dw_clear_for_tlog_reload";
						cmdClear.CommandType = CommandType.StoredProcedure;
						cmdClear.Parameters.AddWithValue("@tlogFileKey", tlogHist.TlogFileKey);
						cmdClear.ExecuteNonQuery();
					}
				}

				// The shared caches and the standalone item are attached before Load, Parse and
				// Process run.
				Tlog t = new Tlog(fi.FullName);

				t.SubdeptDeptHashtable = _subdeptDept;
				t.ItemSubdeptHashtable = _itemSubdept;
				t.GroupingHashtable = _groupings;
				t.SubdepartmentPluMap = _subdepartmentPluMap;
				t.StandaloneTransactionUpc = _standalonePosTransactionUpc;
				t.StandaloneTransactionDepartment = _standalonePosTransactionDepartment;

				// Blank entries are skipped. Other entries are added as written, without trimming.
				string[] suppress = CTS.Common.StringUtils.Split(CydeRex.Settings.Shared.Dw_SuppressWarningStringTypes, ',');
				for (int i = 0; i < suppress.Length; i++)
				{
					string s = suppress[i];
					if (s.Trim() != string.Empty)
						t.SuppressWarningStringTypes.Add(s);
				}
                
				// For each product type that exists and has IncludeInSales set, the matching
				// Include flag on the Tlog is switched on. A missing type leaves its flag
				// unchanged.
				ProductService ps = new ProductService();
				ProductTypeEntity pte = ps.GetProductTypeEntity("1");
				if (!pte.IsNew && pte.IncludeInSales)
					t.IncludeDepositInSales = true;

				pte = ps.GetProductTypeEntity("3");
				if (!pte.IsNew && pte.IncludeInSales)
					t.IncludeDepositReturnInSales = true;

				pte = ps.GetProductTypeEntity("4");
				if (!pte.IsNew && pte.IncludeInSales)
					t.IncludeMiscInSales = true;

				pte = ps.GetProductTypeEntity("5");
				if (!pte.IsNew && pte.IncludeInSales)
					t.IncludeMiscReturnInSales = true;

				pte = ps.GetProductTypeEntity("7");
				if (!pte.IsNew && pte.IncludeInSales)
					t.IncludeStoreCouponInSales = true;
                
				_log.Info("load");
				// Load, Parse and Process run in that order. The item, department and count
				// collections written below are read from the Tlog after Process.
				t.Load();
				_log.Info("parse");
				t.Parse();

				// The -ignore value is split only on commas, and each entry is passed on as is.
				// Without -ignore, Process receives null rather than an empty list.
				List<string> ignore = new List<string>();
				if (ca.CommandLineParser.Params.ContainsKey("ignore"))
				{
					string p = ca.CommandLineParser["ignore"];
					string[] ss = p.Split(new char[] { ',' });
					foreach (string s in ss)
						ignore.Add(s);

					_log.Info("process with ignores '{0}", p);
					t.Process(ignore);
				}
				else
				{
					_log.Info("process");
					t.Process(null);
				}


				_log.Info("update db");
				// Every staging, fact and rollup write below shares this connection and
				// transaction, so a failure in any step rolls them all back. The tlog history
				// saves go through the adapter and are not part of this transaction.
				using (SqlConnection cn = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-6"))
				{
					cn.Open();
					SqlTransaction txn = cn.BeginTransaction(IsolationLevel.ReadCommitted, "tlog");

					_log.Info(string.Format("Tlog:{0} LastWriteTime:{1} SalesDate:{2} DateKey:{3}", fi.Name, fi.LastWriteTime, salesDate.Date, dateDimEntity.DateKey));
					// A fresh entity is saved with refetch, which fills in TlogFileKey. Every
					// later step tags its rows with that key.
					tlogHist = new TlogHistoryEntity();
					tlogHist.FileName = fi.Name;
					tlogHist.CalendarYear = fi.LastWriteTime.Year;
					tlogHist.FilePath = fi.DirectoryName;
					tlogHist.FileDate = fi.LastWriteTime;
					tlogHist.FileLength = fi.Length;
					tlogHist.TlogDateKey = dateDimEntity.DateKey;
					tlogHist.ProcessStartTime = processStart;
					tlogHist.StoreKey = Convert.ToInt16(storeKey);
					da.SaveEntity(tlogHist, true);

					// The step order is required. Staging is emptied and filled from the Tlog,
					// staging2 resolves it to warehouse keys, unknown items are recorded from
					// staging, and the fact insert reads staging2. Costs and buckets are handled
					// once the fact rows exist, and the remaining rollups use the Tlog's counts.
					TruncateDailySalesFactStaging(cn, txn);
					TruncateDailySalesFactStaging2(cn, txn);
					PopulateDailySalesFactStaging(storeKey, t, cn, txn, tlogHist);
					PopulateDailySalesFactStaging2(cn, txn);
					PopulateItemNotInDbHistory(cn, txn, tlogHist);
					PopulateHourlyDepartmentSalesFact(t, cn, txn, tlogHist);
					PopulateAuditNotOnFile(t, cn, txn, tlogHist);
					PopulateItemSellingDepartmentHistory(t, cn, txn, tlogHist);
					PopulateDailySalesFact(cn, txn);
					UpdateCosts(cn, txn, tlogHist.TlogFileKey);
					RollupBuckets(cn, txn, tlogHist.TlogFileKey);
					RollupSubDepartments(t, cn, txn, tlogHist.TlogFileKey);
					RollupDepartments(t, cn, txn, tlogHist.TlogFileKey);
					RollupDepartmentGroups(t, cn, txn, tlogHist.TlogFileKey);
					RollupStoreTotals(t, cn, txn, dateDimEntity.DateKey, tlogHist.TlogFileKey, storeKey);

					_log.Info("commit txn");
					txn.Commit();

					tlogHist.ProcessStopTime = DateTime.Now;
					// The stop time is saved only after the commit. A history row whose stop time
					// was never set marks a load that began but did not commit.
					da.SaveEntity(tlogHist, true);

					TimeSpan processingTime = tlogHist.ProcessStopTime.Subtract(tlogHist.ProcessStartTime);

					// Warnings are numbered from 001 in the order the Tlog recorded them.
					if (t.WarningMessages.Count > 0)
					{
						_emailBody.Add(string.Format("***** WARNING MESSAGES ({0}) *****", t.WarningMessages.Count));

						for (int i = 0; i < t.WarningMessages.Count; i++)
							_emailBody.Add(string.Format("{1:000}: {0}", t.WarningMessages[i], i + 1));

						_emailBody.Add("");
					}

					if (t.OfflineTransactions.Count > 0)
					{
						_emailBody.Add(string.Format("***** Offline Transactions ({0}) *****", t.OfflineTransactions.Count));

						decimal total = 0;
						for (int i = 0; i < t.OfflineTransactions.Count; i++)
						{
							// Each offline entry is an ItemEntryString. Its line shows the parent
							// transaction's details and the entry's extended price, and those
							// prices are summed into the total.
							ItemEntryString ies = (ItemEntryString)t.OfflineTransactions[i];
							_emailBody.Add(string.Format("Txn:{0}, Time:{1}, Terminal:{2}, Opr:{3}, Amount:{4}",
															  ies.Parent.TransNum, ies.Parent.TransDateTime, ies.Parent.Terminal,
															  ies.Parent.Opr, ies.ExtendedPrice));
							total += ies.ExtendedPrice;
						}

						_emailBody.Add(string.Format("Total offline sales: {0}", total));
						_emailBody.Add("");
					}

					_emailBody.Add("***** TLOG SUMMARY *****");
					_emailBody.Add(string.Format("Customers: {0:n0}", t.TotalStoreCustomerCount));
					_emailBody.Add(string.Format("Items: {0:n0}", t.TotalStoreItemCount));
					_emailBody.Add(string.Format("Date: {0:g0}", tlogHist.TlogDateKey));
					_emailBody.Add("");
					_emailBody.Add(string.Format("File Name: {0}", tlogHist.FileName));
					_emailBody.Add(string.Format("File Size: {0:n0}", tlogHist.FileLength));
					_emailBody.Add(string.Format("Start Time: {0}", tlogHist.ProcessStartTime));
					_emailBody.Add(string.Format("Stop Time: {0}", tlogHist.ProcessStopTime));
					_emailBody.Add(string.Format("Elapsed Time: {0}", processingTime));
					_emailBody.Add("");
					_emailBody.Add("");

					// copy to archive folder, delete from process folder
					ZipToArchive(fi);

					processedOk = true;
				} 
			}
			catch (Exception e)
			{
				// The error is logged, passed to HandleException, and its full text is added to
				// the email. The file is not archived.
				_log.Error<Exception>(string.Format("File: {0}", file), e);
				ca.HandleException(e);

				_emailBody.Add("***** ERROR *****");
				_emailBody.Add(e.ToString());
			}
			finally
			{
				// Disposing the adapter happens on every path, including the early return for
				// files before the start date.
				if (da != null)
					da.Dispose();
			}

			return processedOk;
		}

		/// <summary>
		/// Both staging tables are emptied inside the transaction at the start of each file, so
		/// rows left from an earlier file never reach this file's fact rows.
		/// </summary>
		private static void TruncateDailySalesFactStaging(SqlConnection cn, SqlTransaction tx)
		{
			_log.Info("truncate daily_sales_fact_staging");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "truncate table daily_sales_fact_staging";
			cmd.ExecuteNonQuery();
		}

		private static void TruncateDailySalesFactStaging2(SqlConnection cn, SqlTransaction tx)
		{
			_log.Info("truncate daily_sales_fact_staging2");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "truncate table daily_sales_fact_staging2";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Inserts one staging row per item summary, reusing a single command and its parameter
		/// set. Cost starts at 0 and is filled in later by UpdateCosts.
		/// </summary>
		private static void PopulateDailySalesFactStaging(int storeKey, Tlog tlog, SqlConnection cn, SqlTransaction tx, TlogHistoryEntity tlogHist)
		{
			_log.Info("populate daily_sales_fact_staging");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "insert into daily_sales_fact_staging (trans_date, upc, store_id, tlog_file_key, " +
				"sales_quantity, sales_dollar_amount, cost_dollar_amount) values " +
				"(@trans_date, @upc, @store_id, @tlog_file_key, " +
				"@sales_quantity, @sales_dollar_amount, @cost_dollar_amount)";
			cmd.Parameters.Add("@trans_date", SqlDbType.DateTime);
			cmd.Parameters.Add("@upc", SqlDbType.Char);
			cmd.Parameters.Add("@store_id", SqlDbType.SmallInt);
			cmd.Parameters.Add("@tlog_file_key", SqlDbType.Int);
			cmd.Parameters.Add("@sales_quantity", SqlDbType.Decimal);
			cmd.Parameters.Add("@sales_dollar_amount", SqlDbType.Decimal);
			cmd.Parameters.Add("@cost_dollar_amount", SqlDbType.Decimal);

			foreach (Object o in tlog.Items.Keys)
			{
				TlogItemSummary tis = (TlogItemSummary)tlog.Items[o];

				cmd.Parameters["@trans_date"].Value = tis.TransDate;
				// Item codes are left-padded with zeros to 13 characters before they are joined to
				// product_dim.upc, so 12345 becomes 0000000012345.
				cmd.Parameters["@upc"].Value = tis.ItemCode.PadLeft(13, '0');
				cmd.Parameters["@store_id"].Value = storeKey;
				cmd.Parameters["@tlog_file_key"].Value = tlogHist.TlogFileKey;
				cmd.Parameters["@sales_quantity"].Value = tis.SalesQuantity;
				cmd.Parameters["@sales_dollar_amount"].Value = tis.SalesDollars;
				cmd.Parameters["@cost_dollar_amount"].Value = 0;

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// The inner joins drop any staging row whose date, UPC or store has no dimension row, so
		/// those rows never reach the fact table. PopulateItemNotInDbHistory records the unknown
		/// UPCs from the same staging data.
		/// </summary>
		private static void PopulateDailySalesFactStaging2(SqlConnection cn, SqlTransaction tx)
		{
			_log.Info("populate daily_sales_fact_staging2");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = @"
									insert into daily_sales_fact_staging2 select
										dd.date_key,
										pd.product_key,
										sd.store_key,
										ds.tlog_file_key,
										sales_quantity,
										sales_dollar_amount,
										cost_dollar_amount
									from daily_sales_fact_staging ds
									inner join date_dim dd on
										dd.calendar_date = ds.trans_date
									inner join product_dim pd on
										pd.upc = ds.upc
									inner join store_dim sd on
										sd.store_id = ds.store_id";
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Records staged UPCs that have no product_dim row, under this file's key and today's date
		/// key. UPCs whose first three characters are 005 or 099 are left out.
		/// </summary>
		private static void PopulateItemNotInDbHistory(SqlConnection cn, SqlTransaction tx, TlogHistoryEntity tlogHist)
		{
			_log.Info("populate item_not_in_db_history");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = string.Format(@"
INSERT INTO item_not_in_db_history SELECT
	{0},
	dbo.fn_DateToDateKey(GETDATE()),
	ds.store_id,
	ds.upc,
	sales_quantity,
	sales_dollar_amount
from daily_sales_fact_staging ds
left outer join product_dim pd on
	pd.upc = ds.upc
left outer join store_dim sd on
	sd.store_id = ds.store_id
WHERE
	pd.upc IS NULL
    AND LEFT(ds.upc,3) NOT IN ('005','099')
", tlogHist.TlogFileKey);
			// The insert count goes into the email only when it is above zero.
			int rc = cmd.ExecuteNonQuery();
			if (rc > 0)
			{
				_emailBody.Add("****** ITEMS IN TLOG - NOT IN CydeRex *****");
				_emailBody.Add(string.Format("{0} items", rc));
				_emailBody.Add("");
			}
		}

		/// <summary>
		/// Writes one row per department and time-period summary. The date, time, department and
		/// store keys come from each summary, not from the history row.
		/// </summary>
		private static void PopulateHourlyDepartmentSalesFact(Tlog tlog, SqlConnection cn, SqlTransaction tx, TlogHistoryEntity tlogHist)
		{
			_log.Info("populate hourly_department_sales_fact");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = @"insert into hourly_department_sales_fact 
(tlog_file_key, trans_date_key, trans_time_key, department_key, store_key, sales_dollar_amount)
values (@tlogFileKey, @transDateKey, @transTimeKey, @departmentKey, @storeKey, @salesDollars)";
			cmd.Parameters.Add("@tlogFileKey", SqlDbType.Int);
			cmd.Parameters.Add("@transDateKey", SqlDbType.Int);
			cmd.Parameters.Add("@transTimeKey", SqlDbType.Int);
			cmd.Parameters.Add("@departmentKey", SqlDbType.SmallInt);
			cmd.Parameters.Add("@storeKey", SqlDbType.SmallInt);
			cmd.Parameters.Add("@salesDollars", SqlDbType.Decimal);

			foreach (Object o in tlog.DepartmentTimePeriodSummaries.Keys)
			{
				DepartmentTimeSummary dtp = (DepartmentTimeSummary)tlog.DepartmentTimePeriodSummaries[o];

				cmd.Parameters["@tlogFileKey"].Value = tlogHist.TlogFileKey;
				cmd.Parameters["@transDateKey"].Value = dtp.DateKey;
				cmd.Parameters["@transTimeKey"].Value = dtp.TimeKey;
				cmd.Parameters["@departmentKey"].Value = dtp.Department;
				cmd.Parameters["@storeKey"].Value = dtp.StoreNumber;
				cmd.Parameters["@salesDollars"].Value = dtp.SalesDollars;

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Writes one row per not-on-file entry in the Tlog. The store key comes from the history
		/// row, and terminal, time, operator and item come from each entry.
		/// </summary>
		private static void PopulateAuditNotOnFile(Tlog tlog, SqlConnection cn, SqlTransaction tx, TlogHistoryEntity tlogHist)
		{
			_log.Info("populate audit_not_on_file");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = @"insert into audit_not_on_file 
(tlog_file_key, store_key, terminal, exception_timestamp, operator, item_code) values 
(@tlogFileKey, @storeKey, @terminal, @exceptionTimestamp, @operator, @itemCode)";
			cmd.Parameters.Add("@tlogFileKey", SqlDbType.Int);
			cmd.Parameters.Add("@storeKey", SqlDbType.SmallInt);
			cmd.Parameters.Add("@terminal", SqlDbType.Int);
			cmd.Parameters.Add("@exceptionTimestamp", SqlDbType.DateTime);
			cmd.Parameters.Add("@operator", SqlDbType.Int);
			cmd.Parameters.Add("@itemCode", SqlDbType.Char);

			foreach (NotOnFileException nof in tlog.NotOnFiles)
			{
				cmd.Parameters["@tlogFileKey"].Value = tlogHist.TlogFileKey;
				cmd.Parameters["@storeKey"].Value = tlogHist.StoreKey;
				cmd.Parameters["@terminal"].Value = nof.Terminal;
				cmd.Parameters["@exceptionTimestamp"].Value = nof.ExceptionTimestamp;
				cmd.Parameters["@operator"].Value = nof.Operator;
				cmd.Parameters["@itemCode"].Value = nof.ItemCode;

				cmd.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// Inserts a count per item and POS department with host_department set to -1, then fills
		/// host_department from product_dim. Rows whose UPC has no product keep -1.
		/// </summary>
		private static void PopulateItemSellingDepartmentHistory(Tlog tlog, SqlConnection cn, SqlTransaction tx, TlogHistoryEntity tlogHist)
		{
			_log.Info("populate item_selling_dept_history");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = @"insert into item_selling_dept_history 
(tlog_file_key, audit_date_key, store_key, upc, occurrence_count, pos_department, host_department) values 
(@tlogFileKey, dbo.fn_DateToDateKey(GETDATE()), @storeKey, @upc, @occurrenceCount, @posDepartment, -1)";
			cmd.Parameters.Add("@tlogFileKey", SqlDbType.Int);
			cmd.Parameters.Add("@storeKey", SqlDbType.SmallInt);
			cmd.Parameters.Add("@upc", SqlDbType.Char);
			cmd.Parameters.Add("@occurrenceCount", SqlDbType.Int);
			cmd.Parameters.Add("@posDepartment", SqlDbType.SmallInt);

			foreach (string s in tlog.ItemDepartmentCounts.Keys)
			{
				int occurrenceCount = (int)tlog.ItemDepartmentCounts[s];

				// Keys take the form item.department, so "12345.7" gives UPC 0000000012345 and
				// department 7. A key without a dot throws on parts[1], and the whole file fails.
				string[] parts = s.Split(new char[] { '.' });
				string itemCode = parts[0].PadLeft(13, '0');
				short department = short.Parse(parts[1]);

				cmd.Parameters["@tlogFileKey"].Value = tlogHist.TlogFileKey;
				// The store key is read again from the first four characters of the file name,
				// giving the same value ProcessTlog parsed.
				cmd.Parameters["@storeKey"].Value = int.Parse(tlogHist.FileName.Substring(0, 4));
				cmd.Parameters["@upc"].Value = itemCode;
				cmd.Parameters["@occurrenceCount"].Value = occurrenceCount;
				cmd.Parameters["@posDepartment"].Value = department;

				cmd.ExecuteNonQuery();
			}

			_log.Info("matching host departments");

			cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			// The tlog_file_key filter and the -1 test limit the update to rows this file just
			// inserted.
			cmd.CommandText = string.Format(@"
				UPDATE item_selling_dept_history SET
					item_selling_dept_history.host_department = p.subdepartment_key
				FROM item_selling_dept_history 
				INNER JOIN product_dim p ON
					p.upc = item_selling_dept_history.upc
				WHERE
					item_selling_dept_history.tlog_file_key = {0} 
					AND item_selling_dept_history.host_department = -1", tlogHist.TlogFileKey);

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Inserts from staging2 into the daily_sales_fact union view, with every cost and pricing
		/// column set to 0. UpdateCosts fills in costs afterwards. Zero inserted rows is logged as
		/// a warning, and the load continues.
		/// </summary>
		private static void PopulateDailySalesFact(SqlConnection cn, SqlTransaction tx)
		{
			_log.Info("populate daily_sales_fact");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;

			string tableName = "daily_sales_fact";

			cmd.CommandText = string.Format(@"
									insert into {0} (trans_date_key, product_key, store_key, tlog_file_key, sales_quantity, sales_dollar_amount, cost_dollar_amount, assumed_cost_flag, pricing_bucket_key, regular_retail_unit_price, promoted_unit_cost, base_unit_cost, markdown_dollar_amount) select
										daily_sales_fact_staging2.trans_date_key,
										daily_sales_fact_staging2.product_key,
										daily_sales_fact_staging2.store_key,
										daily_sales_fact_staging2.tlog_file_key,
										sales_quantity,
										sales_dollar_amount,
										cost_dollar_amount,
										0,
										0,
										0,
										0,
										0,
										0
									from daily_sales_fact_staging2
									order by trans_date_key, product_key, store_key, tlog_file_key", tableName);

			int rowsInserted = cmd.ExecuteNonQuery();

			if (rowsInserted == 0)
			{
				_log.Warn(string.Format("***** WARNING: {0:N0} sales fact rows inserted *****", rowsInserted));
			}
			else
			{
				_log.Info(string.Format("{0:N0} rows inserted", rowsInserted));
			}
		}

		/// <summary>
		/// Uses a 600-second timeout, twice that of the other steps. A result of zero updated rows
		/// only logs a warning and does not stop the load.
		/// </summary>
		private static void UpdateCosts(SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			_log.Info("update costs on daily_sales_fact");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 600;

			cmd.Transaction = tx;
			cmd.CommandText = "s3_dw_update_tlog_costs";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.AddWithValue("@tlogFileKey", tlogFileKey);

			int rowsUpdated = cmd.ExecuteNonQuery();

			if (rowsUpdated == 0)
				_log.Warn(" ** ERROR: no costs were updated **");
		}

		/// <summary>
		/// Passes only this file's key. It runs in the same transaction, after the fact rows and
		/// cost updates for that key.
		/// </summary>
		private static void RollupBuckets(SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			_log.Info("roll up bucket totals");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;

			cmd.Transaction = tx;
			cmd.CommandText = "s3_dw_rollup_bucket";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@tlogFileKey", SqlDbType.Int);
			cmd.Parameters["@tlogFileKey"].Value = tlogFileKey;

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Truncates temp_subdepartment_count, adds one item row ("I") and one customer row ("C")
		/// per subdepartment, then calls the rollup procedure with the file key. The insert command
		/// keeps the default SqlCommand timeout of 30 seconds.
		/// </summary>
		private static void RollupSubDepartments(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			_log.Info("truncate temp_subdepartment_count");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "truncate table temp_subdepartment_count";

			cmd.ExecuteNonQuery();

			cmd = cn.CreateCommand();
			cmd.Transaction = tx;
			cmd.CommandText = @"
									insert into temp_subdepartment_count 
										(subdepartment_key, count_type, count_value)
										values (@sd, @ct, @cv)";
			cmd.Parameters.Add("@sd", SqlDbType.SmallInt);
			cmd.Parameters.Add("@ct", SqlDbType.Char);
			cmd.Parameters.Add("@cv", SqlDbType.Int);

			foreach (short subDept in tlog.SubDepartmentItemCounts.Keys)
			{
				// The Tlog holds item counts as double and customer counts as int, but both go
				// into the same Int parameter.
				double itemCount = (double)tlog.SubDepartmentItemCounts[subDept];

				cmd.Parameters["@sd"].Value = subDept;
				cmd.Parameters["@ct"].Value = "I";
				cmd.Parameters["@cv"].Value = itemCount;
				cmd.ExecuteNonQuery();
			}

			foreach (short subDept in tlog.SubDepartmentCustomerCounts.Keys)
			{
				int custCount = (int)tlog.SubDepartmentCustomerCounts[subDept];
				cmd.Parameters["@sd"].Value = subDept;
				cmd.Parameters["@ct"].Value = "C";
				cmd.Parameters["@cv"].Value = custCount;
				cmd.ExecuteNonQuery();
			}

			_log.Info("roll up subdept totals");

			cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "s3_dw_rollup_subdept";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@tlog_file_key", SqlDbType.Int);
			cmd.Parameters["@tlog_file_key"].Value = tlogFileKey;

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Follows the same three steps as RollupSubDepartments, using temp_department_count and
		/// s3_dw_rollup_dept, keyed by department.
		/// </summary>
		private static void RollupDepartments(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			_log.Info("truncate temp_department_count");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "truncate table temp_department_count";
			cmd.ExecuteNonQuery();

			cmd = cn.CreateCommand();
			cmd.Transaction = tx;
			cmd.CommandText = @"
									insert into temp_department_count 
										(department_key, count_type, count_value)
										values (@sd, @ct, @cv)";
			cmd.Parameters.Add("@sd", SqlDbType.SmallInt);
			cmd.Parameters.Add("@ct", SqlDbType.Char);
			cmd.Parameters.Add("@cv", SqlDbType.Int);

			foreach (short dept in tlog.DepartmentItemCounts.Keys)
			{
				double itemCount = (double)tlog.DepartmentItemCounts[dept];

				cmd.Parameters["@sd"].Value = dept;
				cmd.Parameters["@ct"].Value = "I";
				cmd.Parameters["@cv"].Value = itemCount;
				cmd.ExecuteNonQuery();
			}

			foreach (short dept in tlog.DepartmentCustomerCounts.Keys)
			{
				int custCount = (int)tlog.DepartmentCustomerCounts[dept];
				cmd.Parameters["@sd"].Value = dept;
				cmd.Parameters["@ct"].Value = "C";
				cmd.Parameters["@cv"].Value = custCount;
				cmd.ExecuteNonQuery();
			}

			_log.Info("roll up dept totals");

			cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "s3_dw_rollup_dept";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@tlog_file_key", SqlDbType.Int);
			cmd.Parameters["@tlog_file_key"].Value = tlogFileKey;

			cmd.ExecuteNonQuery();
		}

		private static void RollupDepartmentGroups(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogFileKey)
		{
			_log.Info("truncate temp_group_count");

			SqlCommand cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "truncate table temp_group_count";
			cmd.ExecuteNonQuery();

			cmd = cn.CreateCommand();
			cmd.Transaction = tx;
			cmd.CommandText = @"
									insert into temp_group_count 
										(major_grouping, count_type, count_value)
										values (@mg, @ct, @cv)";
			cmd.Parameters.Add("@mg", SqlDbType.Char);
			cmd.Parameters.Add("@ct", SqlDbType.Char);
			cmd.Parameters.Add("@cv", SqlDbType.Int);

			foreach (string grp in tlog.GroupItemCounts.Keys)
			{
				double itemCount = (double)tlog.GroupItemCounts[grp];

				cmd.Parameters["@mg"].Value = grp;
				cmd.Parameters["@ct"].Value = "I";
				cmd.Parameters["@cv"].Value = itemCount;
				cmd.ExecuteNonQuery();
			}

			foreach (string grp in tlog.GroupCustomerCounts.Keys)
			{
				int custCount = (int)tlog.GroupCustomerCounts[grp];
				cmd.Parameters["@mg"].Value = grp;
				cmd.Parameters["@ct"].Value = "C";
				cmd.Parameters["@cv"].Value = custCount;
				cmd.ExecuteNonQuery();
			}

			_log.Info("roll up dept totals");

			cmd = cn.CreateCommand();
			cmd.CommandTimeout = 300;
			cmd.Transaction = tx;
			cmd.CommandText = "s3_dw_rollup_group";
			cmd.CommandType = CommandType.StoredProcedure;
			cmd.Parameters.Add("@tlogFileKey", SqlDbType.Int);
			cmd.Parameters["@tlogFileKey"].Value = tlogFileKey;

			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Writes one daily_total_store_counts row for the file, using the date_dim key and the
		/// Tlog's store-wide customer and item totals.
		/// </summary>
		private static void RollupStoreTotals(Tlog tlog, SqlConnection cn, SqlTransaction tx, int tlogDateKey, int tlogFileKey, int storeKey)
		{
			SqlCommand cmd = cn.CreateCommand();
			cmd.Transaction = tx;
			cmd.CommandText = @"
									insert into daily_total_store_counts 
										(tlog_date_key, store_key, tlog_file_key, customer_count, item_count)
										values (@p1, @p2, @p3, @p4, @p5)";
			cmd.Parameters.Add("@p1", SqlDbType.Int);
			cmd.Parameters.Add("@p2", SqlDbType.Int);
			cmd.Parameters.Add("@p3", SqlDbType.Int);
			cmd.Parameters.Add("@p4", SqlDbType.Int);
			cmd.Parameters.Add("@p5", SqlDbType.Int);

			cmd.Parameters["@p1"].Value = tlogDateKey;
			cmd.Parameters["@p2"].Value = storeKey;
			cmd.Parameters["@p3"].Value = tlogFileKey;
			cmd.Parameters["@p4"].Value = tlog.TotalStoreCustomerCount;
			cmd.Parameters["@p5"].Value = tlog.TotalStoreItemCount;
			cmd.ExecuteNonQuery();
		}

		/// <summary>
		/// Returns the files in the process folder whose extension matches the pattern. DoWork has
		/// already checked that the folder exists.
		/// </summary>
		private static List<string> GetFilesToProcess(string pattern)
		{
			List<string> files = new List<string>();
			DirSearch(_tlogProcessFolder, files, pattern);
			return files;
		}

		/// <summary>
		/// Only the given folder is listed, not its subfolders. Only the extension of the pattern
		/// is used, so "*.tlg" matches any file ending in .tlg, whatever the name before it.
		/// </summary>
		private static void DirSearch(string sDir, List<string> files, string pattern)
		{
			// The pattern's case is ignored, as on Windows: the logs are staged as *.TLG.
			foreach (string f in Directory.GetFiles(sDir))
			{
				if (Path.GetExtension(f).Equals(Path.GetExtension(pattern), StringComparison.OrdinalIgnoreCase))
					files.Add(f);
			}
		}

		/// <summary>
		/// the first, highest step in the loading workflow
		/// verifies that the latest updates have been loaded to DW
		/// </summary>
		static bool VerifyDwLoadedToday()
		{
			using (SqlConnection cn = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-4"))
			{
				cn.Open();

				SqlCommand cmd = cn.CreateCommand();
				cmd.CommandTimeout = 0;

				cmd.CommandText = "StatusCodeCheckDate";
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.Parameters.AddWithValue("@statusCode", "dwload.product");

				// A null or DBNull result from StatusCodeCheckDate for status dwload.product is
				// treated as "not loaded today". Any other value is logged as the load time.
				object o = cmd.ExecuteScalar();
				if (o == null || o == DBNull.Value)
				{
					string msg = string.Format("Data warehouse not up-to-date for {0:yyyy-MM-dd}", DateTime.Today);
					_log.Warn(msg);

					_emailBody.Add(msg);
					_emailBody.Add("");
					_emailBody.Add("Tlogs will not be processed until the data warehouse has been successfully loaded.");
					_emailSubject = "Tlogs not processed";

					return false;
				}

				_log.Info(string.Format("Data warehouse was loaded at {0} today.", o));
			}
			return true;
		}

		/// <summary>
		/// Zips the file into archive\&lt;creation year&gt;\&lt;first four name characters&gt;\ and
		/// then deletes the original. The year here comes from the creation time, whereas the
		/// history lookup uses the last write time.
		/// </summary>
		private static void ZipToArchive(FileInfo fi)
		{
			string archiveFolder = _tlogArchiveFolder;
			archiveFolder = System.IO.Path.Combine(archiveFolder, fi.CreationTime.Year.ToString("0000"));
			archiveFolder = System.IO.Path.Combine(archiveFolder, fi.Name.Substring(0, 4));  // subdirectory = nnnn4.TLG


			if (!System.IO.Directory.Exists(archiveFolder))
				System.IO.Directory.CreateDirectory(archiveFolder);

			// zip into archive
			// check for duplicates
			string tlogBackupFile = "";
			string zipName = System.IO.Path.Combine(archiveFolder, string.Format("{0}", fi.Name) + "." + fi.CreationTime.Year.ToString("0000") + ".zip");

			// Example: 0123045A.TLG created in year Y goes to archive\Y\0123\0123045A.TLG.Y.zip.
			// If that file exists, the name gets ^A, then ^B and so on before .zip until a free
			// name is found.
			if (System.IO.File.Exists(zipName))
			{
				bool exists = true;
				int ascii = 65;  // ^A ^B ^C
				do
				{
					tlogBackupFile = "^" + ((char)(ascii)).ToString();
					zipName = System.IO.Path.Combine(archiveFolder, fi.Name + "." + fi.CreationTime.Year.ToString("0000") + tlogBackupFile + ".zip");
					exists = System.IO.File.Exists(zipName);

					ascii++;
				} while (exists);
			}

			_log.Info("archive to " + zipName);

			// The whole file is read into memory so that its CRC32 and size can be set on the
			// entry before the entry is written.
			ZipOutputStream ZipOutput = new ZipOutputStream(System.IO.File.Create(zipName));
			ZipOutput.SetLevel(6);

			System.IO.FileStream fileStream = System.IO.File.OpenRead(fi.FullName);
			byte[] fileContents = new byte[fileStream.Length];
			fileStream.Read(fileContents, 0, fileContents.Length);
			ZipEntry zipEntry = new ZipEntry(fi.Name);

			zipEntry.DateTime = fi.LastWriteTime;
			zipEntry.Size = fileStream.Length;
			fileStream.Close();

			Crc32 crc32 = new Crc32();
			crc32.Reset();
			crc32.Update(fileContents);
			zipEntry.Crc = crc32.Value;
			ZipOutput.PutNextEntry(zipEntry);
			ZipOutput.Write(fileContents, 0, fileContents.Length);
			ZipOutput.Finish();
			ZipOutput.Close();

			// The original is deleted only after the zip has been finished and closed. An
			// exception while zipping leaves it in place.
			fi.Delete();
		}

		/// <summary>
		/// Sends the subject and body built up during the run to the administrator address as one
		/// message. The sender name shows the StoreNumber setting and the machine name.
		/// </summary>
		private static void SendEmail()
		{
			MailMessage mail = new MailMessage();

			mail.From = new MailAddress(Settings.Shared.Email_FromAddr, string.Format("DwTlogProc-{0} [{1}]", CydeRex.Settings.Shared.StoreNumber, Environment.MachineName));
			mail.To.Add(Settings.Shared.Email_SystemAdministratorEmailAddress);

			mail.Subject = _emailSubject;

			#region setup email body text
			StringBuilder sb = new StringBuilder();
			// Each collected line is followed by the platform newline, and a blank line plus an
			// end-of-data marker close the body.
			foreach (string s in _emailBody)
			{
				sb.Append(s);
				sb.Append(Environment.NewLine);
			}

			sb.Append(Environment.NewLine);
			sb.Append("** end of data **");

			mail.Body = sb.ToString();
			#endregion

			SmtpClient SmtpServer = new SmtpClient();
			SmtpServer.Host = Settings.Shared.Email_SmtpServer;
			SmtpServer.Port = Settings.Shared.Email_SmtpPort;
			SmtpServer.EnableSsl = Settings.Shared.Email_EnableSSL;
			SmtpServer.Credentials = new NetworkCredential(Settings.Shared.Email_SmtpUid, Settings.Shared.Email_SmtpPwd);

			_log.Info(string.Format("Sending email via {0} on port {1}", Settings.Shared.Email_SmtpServer, Settings.Shared.Email_SmtpPort));

			SmtpServer.Send(mail);
		}

		/// <summary>
		/// Fills _subdeptDept from subdepartment_dim, narrowing both keys to short. Hashtable.Add
		/// throws on a repeated key, which aborts the run from DoWork.
		/// </summary>
		static void SetupDepartmentsHashtable()
		{
			_log.Info("loading subdepartments");

			using (SqlConnection cn = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-1"))
			{
				cn.Open();
				string getSubDepts = "select subdepartment_key, department_key from subdepartment_dim";
				SqlCommand cmd = new SqlCommand(getSubDepts, cn);

				using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (reader.Read())
					{
						int subdept = reader.GetInt32(0);
						int dept = reader.GetInt32(1);

						_subdeptDept.Add((short)subdept, (short)dept);
					}
				}
			}
		}

		/// <summary>
		/// Fills _itemSubdept with each product's UPC exactly as read from product_dim, mapped to
		/// its subdepartment as a short.
		/// </summary>
		static void SetupItemSubdeptHashtable()
		{

			_log.Info("loading item subdepartments");

			using (SqlConnection cn = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-2"))
			{
				cn.Open();

				string getItemSubDepts = "select upc, subdepartment_key from product_dim";
				SqlCommand cmd = new SqlCommand(getItemSubDepts, cn);

				using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (reader.Read())
					{
						string upc = reader.GetString(0);
						int subdept = reader.GetInt32(1);

						_itemSubdept.Add(upc, (short)subdept);
					}
				}
			}
		}

		/// <summary>
		/// Maps subdepartment keys to the trimmed department_key_upc_code. ISNULL turns a NULL code
		/// into an empty string, so every subdepartment gets an entry.
		/// </summary>
		static void SetupSubdepartmentPluMap()
		{
			_log.Info("loading item subdepartments");

			using (SqlConnection cn = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-2"))
			{
				cn.Open();

				string getSubdeptPlus = "select subdepartment_key, ISNULL(department_key_upc_code, '') from subdepartment_dim";
				SqlCommand cmd = new SqlCommand(getSubdeptPlus, cn);

				using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (reader.Read())
					{
						int subdept = reader.GetInt32(0);
						string plu = reader.GetString(1).Trim();

						_subdepartmentPluMap.Add(subdept, plu);
					}
				}
			}
		}

		/// <summary>
		/// Loads only departments with a non-empty major_grouping, trimmed, so departments without
		/// a grouping have no entry.
		/// </summary>
		static void SetupGroupingsHashtable()
		{
			_log.Info("loading department major groupings");

			using (SqlConnection cn = new SqlConnection(_dwConnectString + ";Application Name=tlogprocessor-3"))
			{
				cn.Open();

				string getGroupings = "select department_key, major_grouping from department_dim where major_grouping <> ''";
				SqlCommand cmd = new SqlCommand(getGroupings, cn);

				using (SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.Default))
				{
					while (reader.Read())
					{
						int dept = reader.GetInt32(0);
						string group = reader.GetString(1).Trim();

						_groupings.Add((short)dept, group);
					}
				}
			}
		}

		static readonly Logger _log = NLog.LogManager.GetCurrentClassLogger();

		// these are static caches, so load them once for all tlogs
		private static Hashtable _itemSubdept = new Hashtable();
		/// <summary>
		/// Keys here are boxed shorts, and a Hashtable does not treat a boxed int as equal to a
		/// boxed short of the same value. Lookups must therefore pass a short.
		/// </summary>
		private static Hashtable _subdeptDept = new Hashtable();
		private static Hashtable _groupings = new Hashtable();
		private static Dictionary<int, string> _subdepartmentPluMap = new Dictionary<int, string>();

		/// <summary>
		/// Set once in DoWork from the product matched by Dw_IbmTlogStandaloneTransactionUpc, then
		/// copied onto each Tlog.
		/// </summary>
		private static string _standalonePosTransactionUpc = string.Empty;
		private static Int16 _standalonePosTransactionDepartment = 0;

		//items that we want to accumulate into a body of an email
		private static List<string> _emailBody = new List<string>();
		/// <summary>
		/// Starts empty. DoWork sets it after the file loop, and VerifyDwLoadedToday sets it when
		/// the load check fails.
		/// </summary>
		private static string _emailSubject = string.Empty;
		private static string _dwConnectString = string.Empty;
		private static string _tlogProcessFolder = string.Empty;
		private static string _tlogArchiveFolder = string.Empty;
	}
}
