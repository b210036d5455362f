/*
 * Runs a single-instance console process that prints reports queued in the report_queue table.
 * Main acquires the app mutex and calls DoWork, which drains the queue once, then loops: it binds
 * a UDP socket on loopback, waits up to the polling interval for any datagram, closes the socket
 * and drains the queue again. The datagram content is only logged, so an arrival and a timeout
 * trigger the same queue pass. The loop ends once elapsed time reaches the configured maximum run
 * minutes, and errors that escape go to Main's handler, which returns -1.
 */
using System;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using Dapper;
using DevExpress.XtraReports.UI;
using CydeRex.Data;
using CydeRex.Data.AppDb;
using CydeRex.Reports;
using NLog;





namespace CydeRex
{
    internal class ReportProcProgram
    {
        static readonly Logger _log = LogManager.GetCurrentClassLogger();

        static int Main()
        {
            try
            {
                // ensure only one ReportProc instance runs at a time
                using (var app = new ConsoleApp())
                {
                    // A false result exits with -1 before any queue or socket work is done.
                    if (!app.AcquireMutex()) return -1;

                    DoWork();

                    return 0;
                }
            }
            catch (Exception ex)
            {
                // Reached by a rethrown non-timeout socket error, a failed Bind, or the fifth
                // failed queue pass.
                ExceptionHandler.Handle(ex);

                return -1;
            }
        }

        static void DoWork()
        {
            var startTime = DateTime.Now;

            _log.Info(string.Format("Connection Profile: {0}", CTS.Data.DataController.ConnectionProfile.Name));
            _log.Info(string.Format("Store Number: {0}", Settings.Shared.StoreNumber));

            _log.Info("handling jobs at startup");
            HandlePrintJobs();

            _log.Info("listening for print requests");

            bool running = true;
            while (running)
            {
                // A new socket is created, bound and closed on every iteration, so the port is
                // unbound while HandlePrintJobs runs and datagrams sent then are not received; the
                // following pass still reads the table.
                var listenSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);

                // The timeout is in milliseconds; a value of 0 or -1 makes ReceiveFrom wait
                // indefinitely.
                listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, Settings.Store.ReportProc_PollingInterval);

                var endPoint = new IPEndPoint(IPAddress.Loopback, Settings.Store.ReportProc_Port);

                listenSocket.Bind(endPoint);

                // ReceiveFrom replaces this with the sender's endpoint; the initial value only
                // fixes the address family.
                EndPoint receivedFrom = new IPEndPoint(IPAddress.Any, Settings.Store.ReportProc_Port);

                try
                {
                    // A datagram longer than 1024 bytes raises a SocketException with a code other
                    // than 10060, which is rethrown.
                    var data = new byte[1024];

                    var length = listenSocket.ReceiveFrom(data, ref receivedFrom);

                    var message = Encoding.ASCII.GetString(data, 0, length).Trim();

                    var ipe = receivedFrom as IPEndPoint;

                    _log.Info(string.Format("Data received: '{0}' from {1}", message, ipe.Address.ToString()));
                }
                catch(SocketException se)
                {
                    var t = DateTime.Now.Subtract(startTime);

                    // 10060 is the Winsock timed-out code produced by the receive timeout; it is
                    // treated as a normal idle tick.
                    if (se.ErrorCode == 10060)
                        _log.Debug(string.Format(". {0}min, {1}secs", (int)t.TotalMinutes, t.Seconds));
                    else
                        throw;
                }

                listenSocket.Close();

                HandlePrintJobs();

                // With a 60-minute maximum, the loop stops after the first iteration ending at or
                // past 60 minutes; the check follows the print pass, so a long pass can overrun
                // the limit.
                var elapsedTime = DateTime.Now.Subtract(startTime);
                if (elapsedTime.TotalMinutes >= Settings.Store.ReportProc_MaxRunMinutes)
                {
                    _log.Info(string.Format("signaling shutdown after {0} minutes", Settings.Store.ReportProc_MaxRunMinutes));
                    running = false;  // end while loop
                }
                else if (elapsedTime.TotalMinutes >= 5)
                    _log.Debug(string.Format(". {0}min, {1}secs", (int)elapsedTime.TotalMinutes, elapsedTime.Seconds));
            }
        }

        static void HandlePrintJobs() 
        {
            // Failures are counted across the whole call, not per pass, and successful passes do
            // not restore them, so five failures in total rethrow.
            int maxAttempts = 5;
            int retry = 0;

            while (maxAttempts > 0)
            {
                try
                {
                    // The retry message appears only from the second retry onward.
                    if (retry > 1)
                        _log.Info(string.Format("look for queued print jobs (retry count:{0})", retry));

                    using (var appDb = new AppDb(App.Instance.Connection.NewConnection(), App.Instance.EntryAssemblyName, null, false, true))
                    {
                        // Rows still lacking end_print_time include jobs whose start was stamped
                        // before an exception, so such jobs are printed again on retry.
                        var sql = "select row_id, report_type, printer_name, number_of_copies, args " +
                                    "FROM report_queue " +
                                    "WHERE end_print_time IS NULL " +
                                    "ORDER BY row_id DESC";

                        var queuedPrintJobs = appDb.Cn.Query<ReportQueue>(sql, commandTimeout: 900).ToList();

                        // Only an empty result leaves the method; after a non-empty pass the while
                        // loop queries again, picking up jobs queued meanwhile.
                        if (queuedPrintJobs.Count == 0) return;

                        foreach (var printJob in queuedPrintJobs)
                        {
                            appDb.Cn.Execute("UPDATE report_queue SET start_print_time = GETDATE() WHERE row_id=@RowId", new { RowId = printJob.row_id });

                            // Report types other than ReceivingReport match no case and are marked
                            // finished without printing.
                            switch (printJob.report_type)
                            {
                                case "ReceivingReport":
                                    // args must hold an integer receive header id; a job whose
                                    // args are not one is logged and marked done like a job with
                                    // no receiving data.
                                    int receivingHeaderId;
                                    if (!int.TryParse(printJob.args, out receivingHeaderId))
                                    {
                                        _log.Warn(string.Format("Printing Failed. '{0}' is not a ReceiveId, on Printer: {1}", printJob.args, printJob.printer_name));
                                        break;
                                    }

                                    var ds = appDb.ReceiveHeader.GetReceivingReportDataset(receivingHeaderId, Settings.Shared.StoreNumber);

                                    if (ds.Tables[0].Rows.Count == 0)
                                    {
                                        _log.Warn(string.Format("Printing Failed. There is no receiving data for ReceiveId: '{0:n0}' to print on Printer: {1}", receivingHeaderId, printJob.printer_name));
                                        break;
                                    }

                                    var report = new ReceivingReport();

                                    report.DataSource = ds;

                                    using (report)
                                    {
                                        report.CreateDocument();

                                        // A copy count of zero or less prints nothing, yet the job
                                        // is still marked finished.
                                        for (int i = 0; i < printJob.number_of_copies; i++)
                                        {
                                            _log.Info(string.Format("printing receiving report: receiveid: {0:n0}, printer: {3}, copy {1} of {2}", receivingHeaderId, i + 1, printJob.number_of_copies, printJob.printer_name));

                                            try
                                            {
                                                var printTool = new ReportPrintTool(report);

                                                printTool.Print(printJob.printer_name);

                                                _log.Info("printed successfully");
                                            }
                                            catch (Exception ex)
                                            {
                                                _log.Error("Printing Failed", ex);
                                                ExceptionHandler.Handle(ex);

                                                // This leaves only the copy loop; remaining copies
                                                // are skipped and the job is still marked finished,
                                                // so print errors never trigger the outer retry.
                                                break;
                                            }
                                        }
                                    }

                                    break;
                            }

                            _log.Info(string.Format("updating end_print_time for row_id {0}", printJob.row_id));
                            // Every case reaches this update, including the warning paths, so a
                            // job stays open only when an exception escapes to the outer catch.
                            appDb.Cn.Execute("UPDATE report_queue SET end_print_time = GETDATE() WHERE row_id=@RowId", new { RowId = printJob.row_id });
                        }
                    }
                }
                catch (Exception ex)
                {
                    _log.Error(ex.Message);

                    maxAttempts--;
                    retry++;

                    if (maxAttempts == 0)
                        throw;

                    _log.Info("retry in 10 seconds...");
                    // With five attempts, at most four 10-second waits occur before the final
                    // failure is rethrown.
                    System.Threading.Thread.Sleep(10000);
                }
            }
        }
    }
}
