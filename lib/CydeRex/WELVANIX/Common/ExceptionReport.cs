/*
 * Captures an exception with the moment the report is built, and writes it as a text file or as an
 * exception_report row through Dapper. Both outputs share _time and the Context text. SaveToDisk
 * names the program from the assembly passed to it, while SaveToDb uses the constructor's. The
 * file name takes the exception's short type name; the row takes its full name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Dapper;

namespace WELVANIX.Common
{
    /// <summary>
    /// A report of an exception: what happened, in which program, on which machine, with the
    /// context the caller adds; saved as a file and as a row of exception_report.
    /// </summary>
    public class ExceptionReport
    {
        readonly Exception _exception;
        readonly Assembly _assembly;
        /// <summary>
        /// Set once, when the report is built, so the file name, its Time line and report_time all
        /// show the same moment, whenever each save runs.
        /// </summary>
        readonly DateTime _time = DateTime.Now;

        public ExceptionReport(Exception exception, Assembly assembly)
        {
            _exception = exception;
            _assembly = assembly;
        }

        public Dictionary<string, string> ContextInfo { get; set; }

        string Context
        {
            // Each pair becomes one line, e.g. Store: 1 and Lane: 3 give two lines; a null
            // ContextInfo leaves a blank line in the file.
            get { return ContextInfo == null ? "" : string.Join(Environment.NewLine, ContextInfo.Select(c => c.Key + ": " + c.Value)); }
        }

        /// <summary>Writes the report into folder as yyyyMMdd-HHmmss-fff-&lt;exception type&gt;.txt; the file's path.</summary>
        public string SaveToDisk(string folder, Assembly assembly)
        {
            Directory.CreateDirectory(folder);
            // Two reports of one exception type built in the same millisecond get the same path,
            // and WriteAllText replaces the earlier file.
            string file = Path.Combine(folder, string.Format("{0:yyyyMMdd-HHmmss-fff}-{1}.txt", _time, _exception.GetType().Name));
            var sb = new StringBuilder();
            sb.AppendLine("Time: " + _time.ToString("yyyy-MM-dd HH:mm:ss.fff"));
            sb.AppendLine("Machine: " + Environment.MachineName);
            sb.AppendLine("Application: " + assembly.GetName().Name + " " + assembly.GetName().Version);
            sb.AppendLine(Context);
            sb.AppendLine();
            sb.AppendLine(_exception.ToString());
            File.WriteAllText(file, sb.ToString());
            return file;
        }

        public void SaveToDb(string connectString)
        {
            using (var cn = new SqlConnection(connectString))
                cn.Execute(@"insert into exception_report (report_time, machine_name, application, exception_type, message, context, details)
                    values (@time, @machine, @application, @type, @message, @context, @details)", new
                {
                    time = _time, machine = Environment.MachineName, application = _assembly.GetName().Name, type = _exception.GetType().FullName,
                    message = _exception.Message, context = Context, details = _exception.ToString(),
                });
        }
    }
}
