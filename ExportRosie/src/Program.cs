/*
 * Exports item, price and movement data for each non-HQ store to pipe-delimited text files by
 * running bcp.exe, then uploads every .txt file in the export folder to S3. Each uploaded file is
 * then moved into a year/month archive folder. Main takes a mutex and turns away Lane installs
 * before DoWork runs Export and then Upload, always in that order. A bcp failure throws out of
 * Export, so Upload is skipped and Main returns -1. An S3 error is only logged, so the run still
 * returns 0.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;
using Dapper;
using Humanizer;
using NLog;
using CydeRex.Biz.Poco;
using CTS.Data;

namespace CydeRex
{
   class Program
   {
      /// <summary>
      /// Every failure is returned as -1, whether the mutex is not acquired, the install is a Lane
      /// or an exception reaches Main.
      /// </summary>
      static readonly NLog.Logger _log = LogManager.GetCurrentClassLogger();

      static int Main(string[] args)
      {
         using (var app = new ConsoleApp(args))
         {
            try
            {
               // acquire the application mutex
               if (!app.AcquireMutex())
                  return -1;

               // only SS and HQ installs are supported
               if (Settings.Licensing.StoreType == StoreType.Lane)
               {
                  _log.Info($"ExportRosie only works for InstallType 'SS' or 'HQ'");
                  return -1;
               }

               return DoWork();
            }
            catch (Exception e)
            {
               app.HandleException(e);
               return -1;
            }
         }

      }

      /// <summary>
      /// Builds ArchiveDir, then a four-digit year folder, then a month folder named as two-digit
      /// month, a dash and the short month name, creating each level when missing. It then moves
      /// the uploaded file there under its own name, which includes the run's timestamp.
      /// </summary>
      private static void Archive(FileInfo fi)
      {
         var dir = ConfigurationManager.AppSettings["ArchiveDir"];
         if (!Directory.Exists(dir))
         {
            Directory.CreateDirectory(dir);
            _log.Debug("\tcreated {0}", dir);
         }

         // Today's date picks the folder, not the export time, so a run crossing midnight archives
         // into the new day's month.
         var now = DateTime.Today;
         var year = String.Format("{0:0000}", now.Year);
         dir = Path.Combine(dir, year);
         if (!Directory.Exists(dir))
         {
            Directory.CreateDirectory(dir);
            _log.Debug("\tcreated {0}", dir);
         }

         var month = string.Format("{0:MM}-{0:MMM}", now);
         dir = Path.Combine(dir, month);
         if (!Directory.Exists(dir))
         {
            Directory.CreateDirectory(dir);
            _log.Debug("\tcreated {0}", dir);
         }

         // move file
         var target = Path.Combine(dir, fi.Name);
         File.Move(fi.FullName, target);
         _log.Debug("\tarchived {0} to {1}", fi.FullName, target);
      }

      private static int DoWork()
      {
         // Upload sends every .txt file left in ExportDir, so files from an earlier run whose
         // upload failed go out with this run's files.
         Export();
         Upload();
         return 0;
      }

      private static void Export()
      {
         // get default connection profile
         var profile = DataController.DefaultConnection.Name;

         // get list of local stores
         List<StoreConfigPoco> storeConfigs = null;
         using (var cn = App.Instance.Connection.NewConnection())
         {
            storeConfigs = GetStores(cn);
         }

         // connection strings
         var cbPos = new SqlConnectionStringBuilder {PersistSecurityInfo = true};
         // Item and price queries use the default profile's database, while movement uses the
         // separate "Dw" connection.
         cbPos.ConnectionString = DataController.ConnectionProfile.Connections[profile].ConnectString;
         var cbDw = new SqlConnectionStringBuilder {PersistSecurityInfo = true};
         cbDw.ConnectionString = DataController.ConnectionProfile.Connections["Dw"].ConnectString;

         var dir = ConfigurationManager.AppSettings["ExportDir"];
         if (!Directory.Exists(dir))
         {
            Directory.CreateDirectory(dir);
            _log.Debug("created {0}", dir);
         }

         // One timestamp for the whole run gives every file in this run the same prefix.
         var stamp = String.Format("{0:yyyyMMddHHmmss}", DateTime.Now);
         var i = 0;
         foreach (var sc in storeConfigs)
         {
            i++;
            _log.Debug("Processing store {0} ({1}/{2})", sc.StoreId, i, storeConfigs.Count);
            
            // export
            ExportItem(sc, cbPos, GetOutFile(dir, stamp, "Item", sc.StoreId));
            ExportPrice(sc, cbPos, GetOutFile(dir, stamp,"Price", sc.StoreId));
            ExportMvmt(sc, cbDw, GetOutFile(dir, stamp,"Mvmt", sc.StoreId));
         }
      }

      /// <summary>
      /// For example, name "Item" and store 7 give "&lt;stamp&gt;_Item_0007.txt". Ids above 9999
      /// keep all their digits.
      /// </summary>
      private static string GetOutFile(string dir, string prefix, string name, int storeId)
      {
         var file = String.Format("{0}_{1}_{2:0000}.txt", prefix, name, storeId);
         return Path.Combine(dir, file);
      }

      private static ProcessStartInfo GetStartInfo()
      {
         // Only standard output is redirected, so the callers can read it and include it in the
         // failure message.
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
      /// Brackets a SQL identifier and doubles any closing bracket, so "a]b" becomes "[a]b]]".
      /// </summary>
      private static string QuoteName(string name)
      {
         if (string.IsNullOrEmpty(name))
            return string.Empty;
         return "[" + name.Replace("]", "]]") + "]";
      }

      /// <summary>
      /// Quotes one argument by Windows command-line rules. Backslashes stay literal unless they
      /// come before a quote or the closing quote, and those runs are doubled.
      /// </summary>
      private static string QuoteArg(string value)
      {
         if (string.IsNullOrEmpty(value))
            return "\"\"";
         var sb = new StringBuilder("\"");
         var backslashes = 0;
         foreach (var ch in value)
         {
            if (ch == '\\')
            {
               backslashes++;
               continue;
            }
            // Before a quote, n backslashes become 2n+1 so the quote stays literal: a"b becomes
            // "a\"b".
            sb.Append('\\', ch == '"' ? backslashes * 2 + 1 : backslashes);
            sb.Append(ch);
            backslashes = 0;
         }
         // Trailing backslashes are doubled so they do not escape the closing quote: C:\out\
         // becomes "C:\out\\".
         sb.Append('\\', backslashes * 2);
         sb.Append('"');
         return sb.ToString();
      }

      private static void ExportItem(StoreConfigPoco sc, SqlConnectionStringBuilder cb, string outfile)
      {
         _log.Debug("\texporting {0}", outfile);
         using (var p = new Process())
         {
            p.StartInfo = GetStartInfo();
            // The query, file, server and credentials are each quoted separately so spaces or
            // quotes in them survive as single bcp arguments. -c writes character data, and -t
            // sets the pipe as the field separator.
            p.StartInfo.Arguments =
               String.Format(
                  "{0} queryout {1} -S {2} -U {3} -P {4} -t \"|\" -c",
                  QuoteArg(String.Format("exec {0}..Rosie_Item {1:g0}", QuoteName(cb.InitialCatalog), sc.StoreId)),
                  QuoteArg(outfile), QuoteArg(cb.DataSource), QuoteArg(cb.UserID), QuoteArg(cb.Password));
            p.Start();
            // Output is read to the end before WaitForExit, because a full, unread stdout pipe
            // could otherwise block bcp and the wait would never end.
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // A failed bcp leaves no file, or part of one, which is removed so it is never
            // uploaded; the run stops.
            if (p.ExitCode != 0)
            {
               File.Delete(outfile);
               throw new Exception(string.Format("BCP failed: {0}", output));
            }
         }
      }

      private static void ExportMvmt(StoreConfigPoco sc, SqlConnectionStringBuilder cb, string outfile)
      {
         _log.Debug("\texporting {0}", outfile);
         using (var p = new Process())
         {
            p.StartInfo = GetStartInfo();
            // Same bcp call as ExportItem but runs Rosie_Mvmt, with cb being the Dw connection.
            p.StartInfo.Arguments =
               String.Format(
                  "{0} queryout {1} -S {2} -U {3} -P {4} -t \"|\" -c",
                  QuoteArg(String.Format("exec {0}..Rosie_Mvmt {1:g0}", QuoteName(cb.InitialCatalog), sc.StoreId)),
                  QuoteArg(outfile), QuoteArg(cb.DataSource), QuoteArg(cb.UserID), QuoteArg(cb.Password));
            p.Start();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            // As in ExportItem, the partial file is deleted and the run stops.
            if (p.ExitCode != 0)
            {
               File.Delete(outfile);
               throw new Exception(string.Format("BCP failed: {0}", output));
            }
         }
      }

      private static void ExportPrice(StoreConfigPoco sc, SqlConnectionStringBuilder cb, string outfile)
      {
         _log.Debug("\texporting {0}", outfile);
         using (var p = new Process())
         {
            p.StartInfo = GetStartInfo();
            // Same bcp call as ExportItem but runs Rosie_Price against the default database.
            p.StartInfo.Arguments =
               String.Format(
                  "{0} queryout {1} -S {2} -U {3} -P {4} -t \"|\" -c",
                  QuoteArg(String.Format("exec {0}..Rosie_Price {1:g0}", QuoteName(cb.InitialCatalog), sc.StoreId)),
                  QuoteArg(outfile), QuoteArg(cb.DataSource), QuoteArg(cb.UserID), QuoteArg(cb.Password));
            p.Start();
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0)
            {
               File.Delete(outfile);
               throw new Exception(string.Format("BCP failed: {0}", output));
            }
         }
      }

      private static List<StoreConfigPoco> GetStores(SqlConnection cn)
      {
         // Rows with a NULL SoftwareVersion are excluded as well, because comparing NULL with <>
         // is not true. Ordering by StoreId keeps the progress count in a stable order.
         return cn.Query<StoreConfigPoco>("SELECT * FROM StoreConfig WHERE SoftwareVersion<>'HQ' ORDER BY StoreId").ToList();
      }

      private static void Upload()
      {
         var bucket = ConfigurationManager.AppSettings["AWSBucketName"];
         _log.Debug("Uploading files to AWS S3 bucket '{0}'", bucket);

         // create S3 client, uses keys in App.config
         using (var client = new AmazonS3Client(RegionEndpoint.USEast1))
         {
            try
            {
               var dir = ConfigurationManager.AppSettings["ExportDir"];
               var files = Directory.GetFiles(dir, "*.txt");
               foreach (var file in files)
               {
                  var fi = new FileInfo(file);
                  // The S3 key is AWSObjectPrefix followed directly by the file name, so the
                  // prefix must carry its own separator if one is wanted.
                  var key = ConfigurationManager.AppSettings["AWSObjectPrefix"]+fi.Name;
                  var request = new PutObjectRequest
                  {
                     BucketName = bucket,
                     Key = key,
                     FilePath = fi.FullName
                  };

                  _log.Debug("\tupload {0} to '{1}' in bucket '{2}' ({3})", fi.FullName,
                     key, ConfigurationManager.AppSettings["AWSBucketName"], fi.Length.Bytes().Humanize("#.#"));
                  var startTime = DateTime.Now;
                  client.PutObject(request);
                  var elapsed = DateTime.Now.Subtract(startTime);
                  _log.Debug("\tcomplete in {0}", elapsed.Humanize(4));

                  // Each file is archived right after its own upload. If a later upload fails, the
                  // files still waiting remain in ExportDir for the next run.
                  Archive(fi);
               }
            }
            catch (AmazonS3Exception amazonS3Exception) // amazon s3 exception
            {
               // The exception is logged and swallowed, so the program still returns 0. Exceptions
               // of other types reach Main and give -1.
               _log.ErrorException("", amazonS3Exception);
               // These two error codes point to bad credentials. Any other code is logged with its
               // message.
               if (amazonS3Exception.ErrorCode != null &&
                   (amazonS3Exception.ErrorCode.Equals("InvalidAccessKeyId") ||
                    amazonS3Exception.ErrorCode.Equals("InvalidSecurity")))
               {
                  _log.Warn("Please check the provided AWS Credentials.");
               }
               else
               {
                  _log.Warn("An Error, number {0}, occurred when listing buckets with the message '{1}",
                     amazonS3Exception.ErrorCode, amazonS3Exception.Message);
               }
            }
         }
      }
   }
}
