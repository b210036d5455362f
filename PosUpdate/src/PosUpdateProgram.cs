/*
 * Runs as a console service that sends queued point-of-sale maintenance to the register interface.
 * Main takes a mutex and hands over to DoWork. DoWork waits until the POS connection tests good,
 * then loops: it writes an hourly heartbeat, queues due auto-apply batches at most once a minute,
 * and drains every unprocessed queue header through ProcessPosBatch. ProcessPosBatch calls
 * ProcessOnePosQueueItem for each item, and that method prices the item and pushes it and its
 * linked UPCs through UpdatePOS. The static services, the per-batch AppDb pair and the POS
 * interface are shared by all of these methods. An RcoException from an item is passed up to the
 * batch loop, which blocks until the connection comes back.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Collections.Generic;
using System.Threading;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Configuration;
using SD.LLBLGen.Pro.ORMSupportClasses;
using CydeRex.Settings;
using static CydeRex.Settings.Shared;
using CydeRex.Pos;
using CydeRex.Pos.Ibm;
using CydeRex.Pos.Ibm.Rco;
using CydeRex.Store.Biz;
using CydeRex.Shared.Dal;
using CydeRex.Shared.Dal.HelperClasses;
using CydeRex.Shared.Dal.EntityClasses;
using CTS.Common;
using NLog;
using CydeRex.Data.AppDb;
using CydeRex.Shared.Dal.DatabaseSpecific;
using CydeRex.Shared.Biz;


namespace CydeRex.Store
{
  /// <summary>
  /// Static driver for the update loop. All state lives in static fields that DoWork sets up before
  /// any other method runs, so no method here may be called before DoWork has created the services
  /// and the POS interface.
  /// </summary>
  class PosUpdateProgram
  {
    static readonly NLog.Logger _log = NLog.LogManager.GetCurrentClassLogger();
    static string _serverAppConnectionProfile = string.Empty;
    static PosQueueService _posQueueService = null;
    /// <summary>
    /// In this class it is used only for the lowest-price lookup in ProcessOnePosQueueItem; every
    /// other product read and save goes through _prodService.
    /// </summary>
    static CydeRex.Store.Biz.ProductService _storeProdService = null; //methods in the store version take precedence over the shared version
    static ProductBatchService _prodBatchService = null;
    static CydeRex.Shared.Biz.ProductService _prodService = null;
    /// <summary>
    /// Replaced with a new instance before each queue header is processed and disposed after it.
    /// Item processing uses it for DataFix and WIC audits, for batch-detail and batch-detail-store
    /// reads and writes, and passes it on to the register update.
    /// </summary>
    static AppDb _appDb = null;
    /// <summary>
    /// Wraps the separate NoTrack connection. It is used only to mark batch-detail rows as sent.
    /// </summary>
    static AppDb _appDbNoTrack = null;
    /// <summary>
    /// Chosen once in DoWork from the EnableNullPosInterface setting, then shared by the connection
    /// tests, deletes and item updates.
    /// </summary>
    static IPosInterface _posInterface = null;

    /// <summary>
    /// Returns -1 when AcquireMutex reports false or when anything thrown escapes DoWork after it
    /// has been passed to ExceptionHandler. Otherwise it returns DoWork's result, so an exit code
    /// of -1 does not tell these cases apart.
    /// </summary>
    static int Main(string[] args)
    {

      try
      {
        using (ConsoleApp ca = new ConsoleApp(args))
        {
          if (ca.AcquireMutex() == false)
            return (-1);
          else
            return (DoWork(ca));
        }
      }
      catch (Exception ex)
      {
        ExceptionHandler.Handle(ex);
        return (-1);
      }

    }

    /// <summary>
    /// Set once in DoWork and read only by ShouldContinueRunning to limit the run to about an hour.
    /// </summary>
    static DateTime _startedTime;
    /// <summary>
    /// Starts at DateTime.MinValue, so the elapsed time on the first pass is huge and auto-apply
    /// runs at once. It is updated only when ProcessAutoApplyBatches finishes.
    /// </summary>
    static DateTime _lastAutoApplyCheck;
    /// <summary>
    /// DateTime.MinValue means no heartbeat has been written yet, which the loop checks for so that
    /// the first pass logs a dot.
    /// </summary>
    static DateTime _lastHeartbeat;

    /// <summary>
    /// Builds the services, blocks until the POS answers, then loops until a finished round of
    /// batches finds the run older than 60 minutes. Anything thrown outside the inner per-batch try
    /// is logged and handed to the console app, and then the process is killed.
    /// </summary>
    static int DoWork(ConsoleApp ca)
    {


      try
      {
        // Only the exact value "Y" selects the null interface. A missing key gives null, which
        // differs from "Y", so it selects the register interface.
        if (ConfigurationManager.AppSettings["EnableNullPosInterface"] != "Y")
          _posInterface = new Ibm4680PosInterface();
        else
          _posInterface = new NullPosInterface();

        _posQueueService = new PosQueueService();
        _storeProdService = new CydeRex.Store.Biz.ProductService();
        _prodBatchService = new ProductBatchService();
        _prodService = new CydeRex.Shared.Biz.ProductService();

        
        // Taken before the connection test, so time spent waiting for the POS counts toward the
        // one-hour limit.
        _startedTime = DateTime.Now;

        // TestPosInterface does not return until TestConnection succeeds, so the item files are
        // opened only on a working connection.
        TestPosInterface();
        _posInterface.OpenItemFiles();

        bool keepWorking = true;

        // keepWorking changes only after at least one batch has been sent. While the queue stays
        // empty the loop keeps polling every five seconds, however long the program has run.
        while (keepWorking == true)
        {
          TimeSpan heartBeat = DateTime.Now.Subtract(_lastHeartbeat);
          if ((_lastHeartbeat == DateTime.MinValue) ||
              (heartBeat.TotalHours >= 1)) //write out a dot to the logs every hour to show that the program is ok
          {
            _log.Debug(".");
            _lastHeartbeat = DateTime.Now;
          }

          PosMonitorMessage pmmsg = null;

          // The check runs when more than one full minute has passed. An exception from
          // ProcessAutoApplyBatches is not caught inside this loop; it reaches the outer handler,
          // which kills the process.
          TimeSpan aaCheckTime = DateTime.Now.Subtract(_lastAutoApplyCheck);
          if (aaCheckTime.TotalMinutes > 1)
            ProcessAutoApplyBatches(ca);

          // A key of 0 means nothing is waiting. Deadlocks on this read are retried by
          // GetNextPosQueueHeaderId.
          int nextPhHeaderKey = GetNextPosQueueHeaderId();

          if (nextPhHeaderKey == 0)
          {
            // Idle path: the message does not ask the monitor to refresh, and the loop sleeps five
            // seconds before polling again.
            pmmsg = new PosMonitorMessage("No POS maintenance to send.", Color.Chocolate, Color.WhiteSmoke);
            pmmsg.SignalRefresh = false;
            _posQueueService.LogToMonitor(pmmsg);
            GC.Collect();
            Thread.Sleep(5000);
          }
          else
          {
            // Called once for each round of batches, before the first batch of the round is sent.
            ca.LoadStaticSettings();
            pmmsg = new PosMonitorMessage(string.Format("Sending maintenance now."), Color.White, Color.Green);
            pmmsg.IsError = true;
            _posQueueService.LogToMonitor(pmmsg);

            int nBatchesApplied = 0;

            // Processes one header per pass and then asks for the next key, so headers queued
            // during the round are drained in the same round. A failed header does not stop the
            // round.
            do
            {
              try
              {
                //create a new appDb in each iteration to reset command timeout back to default
                _appDb = new AppDb(CydeRex.Store.Biz.Utils.NewConnection(ConnectionType.Server), "PosUpdate", null, false, true);

                //No Track Connection is used for updating [ProductBatchDetail] at the end of batch process
                _cnNoTrack = App.Instance.Connection.NewConnection(null, "NoTrack");
                // The NoTrack connection is kept in the static _cnNoTrack and replaced for every
                // header.
                _appDbNoTrack = new AppDb(_cnNoTrack, "PosUpdate", null, false, true);

                // nBatchesApplied is raised only when ProcessPosBatch returns normally, so failed
                // headers are left out of the summary count.
                ProcessPosBatch(nextPhHeaderKey);
                nBatchesApplied++;
              }
              catch (RcoException ex)
              {
                // Reached when item processing rethrows an RcoException. This handler does not
                // return until the POS tests good again, so no further batch is attempted while
                // the connection is down.
                string errMsg = string.Format("{0}", ex.Message);
                pmmsg = new PosMonitorMessage(errMsg, Color.White, Color.Red);
                pmmsg.IsError = true;
                _posQueueService.LogToMonitor(pmmsg);
                
                _log.Error(ex.Message);

                // Marks the start of the outage and is used for the down-time text. lastEmailSent
                // is set far in the past so that the first failed test is reported at once.
                DateTime aaCheckTimeForConnection = DateTime.Now;
                DateTime lastEmailSent = new DateTime(1900, 1, 1);

                bool posConnectionRestored = false;

                // Every five seconds it resets the connection and tests it. Each failure is shown
                // on the monitor and logged, and ExceptionHandler is called at most once an hour.
                while (!posConnectionRestored)
                {
                  Thread.Sleep(5000);
                  _posInterface.ResetConnection();
                  ServiceResult serviceResultForConnection = _posInterface.TestConnection();
                  if (serviceResultForConnection.Successful)
                  {
                    TimeSpan totalTimeForTest = DateTime.Now.Subtract(aaCheckTimeForConnection);
                    // TimeSpan.Hours leaves out whole days, so an outage of 25 h 3 min 0 s prints
                    // as 01:03:00.
                    string autoMsg = string.Format("POS connection restored.  Was down for {0:00}:{1:00}:{2:00}",
                      totalTimeForTest.Hours,
                      totalTimeForTest.Minutes,
                      totalTimeForTest.Seconds);

                    pmmsg = new PosMonitorMessage(autoMsg, Color.White, Color.Green);
                    pmmsg.IsError = true;
                    _posQueueService.LogToMonitor(pmmsg);
                    posConnectionRestored = true;

                  }
                  else
                  {
                    pmmsg = new PosMonitorMessage(serviceResultForConnection.Exception.Message, Color.White, Color.Red);
                    pmmsg.IsError = true;
                    _posQueueService.LogToMonitor(pmmsg);
                    _log.Error(serviceResultForConnection.Exception);


                    if (DateTime.Now.Subtract(lastEmailSent).TotalMinutes > 60)
                    {
                      //pop an exception repeatedly until the issue is corrected
                      TimeSpan diff = DateTime.Now.Subtract(aaCheckTimeForConnection);
                      // The wrapped exception carries the original RcoException text plus the
                      // elapsed time. The failed test's exception becomes its inner exception.
                      Exception exNew = new Exception(string.Format("{0} [down for {1:00}:{2:00}:{3:00}]",
                        errMsg,
                        diff.Hours,
                        diff.Minutes,
                        diff.Seconds), serviceResultForConnection.Exception);
                      ExceptionHandler.Handle(exNew);
                      lastEmailSent = DateTime.Now;
                    }
                  }

                }
              }
              catch (Exception ex)
              {
                // Any other failure of a batch is shown, passed to the console app, and followed
                // by a five-second pause. The do loop then goes on to the next key.
                string strMsg = string.Format("{0}", ex.Message);
                pmmsg = new PosMonitorMessage(strMsg, Color.White, Color.Red);
                pmmsg.IsError = true;
                _posQueueService.LogToMonitor(pmmsg);

                ca.HandleException(ex);
                Thread.Sleep(5000);

              }
              finally
              {
                // If the AppDb constructor threw before assignment, this disposes the instance
                // from the previous batch again, or on the first batch nothing.
                if (_appDb != null) _appDb.Dispose();
                if (_appDbNoTrack != null) _appDbNoTrack.Dispose();
              }

              //try again
              nextPhHeaderKey = _posQueueService.GetNextUnprocessedPosQueueHeaderKey();
            } while (nextPhHeaderKey != 0);

            // Reports only the headers that completed, for example 3 when four were attempted and
            // one threw.
            pmmsg = new PosMonitorMessage(string.Format("{0:n0} POS batches applied", nBatchesApplied), Color.Chocolate, Color.WhiteSmoke);
            pmmsg.SignalRefresh = true;
            pmmsg.IsError = true;
            _log.Info(pmmsg.Text);
            _posQueueService.LogToMonitor(pmmsg);
            GC.Collect();

            // Checked only here, after the queue has been drained, so a run never stops in the
            // middle of a round.
            keepWorking = ShouldContinueRunning();
          }
        }

        _log.Info("exiting");
        // Ends the process with code 0, so the return below is not reached on this path.
        Environment.Exit(0);
        return (0);
      }
      catch (Exception ex)
      {
        // Last-resort handler: the error is logged and given to the console app, and then the
        // current process is killed instead of returning normally.
        _log.Error("ERROR", ex);
        ca.HandleException(ex);
        _log.Info("terminating forcefully");
        Process.GetCurrentProcess().Kill();
        _log.Info("returning -1");
        return (-1);
      }
    }

    /// <summary>
    /// Loads a queue header with up to five attempts and 10-second waits between them. Any
    /// ORMQueryExecutionException is retried. A SqlException is retried only for numbers 1205 and 2
    /// and is rethrown at once for any other number. Five failures in a row mean four waits of
    /// about 40 seconds in all, and then the fifth error is rethrown.
    /// </summary>
    private static PosQueueHeaderEntity GetPosQueueHeaderEntity(int posQueueHeaderKey)
    {
      PosQueueHeaderEntity posQueueHeader = null;

      //retry 5 times in case of lock
      int retryCount = 5;
      int retryCountActual = 0;
      while (retryCount > 0)
      {
        try
        {
          if (retryCountActual > 0)
            _log.Info(string.Format("retrying operation (retry count:{0})", retryCountActual));
          posQueueHeader = _posQueueService.GetPosQueueHeaderByHeaderKey(posQueueHeaderKey, true);
          // Setting -1 ends the loop on success. The counter is otherwise used only to stop after
          // five failures.
          retryCount = -1;
        }
        catch (ORMQueryExecutionException ex1)
        {
          _log.Error(ex1.Message);
          retryCount--;
          retryCountActual++;
          if (retryCount == 0)
            throw;
          _log.Info("retry in 10 seconds...");
          Thread.Sleep(10000);
        }
        catch (SqlException ex)
        {
          _log.Error(ex.Message, ex);
          if ((ex.Number != 1205) &&
              (ex.Number != 2))
            throw;
          retryCount--;
          retryCountActual++;
          if (retryCount == 0)
            throw;
          _log.Info("retry in 10 seconds...");
          Thread.Sleep(10000);
        }
      }
      return posQueueHeader;
    }

    /// <summary>
    /// Same retry pattern as GetPosQueueHeaderEntity, but only for SqlException numbers 1205 and 2.
    /// The loop ends only by assigning the key or by throwing, so the initial -1 is never returned.
    /// </summary>
    private static int GetNextPosQueueHeaderId()
    {
      int posQueueHeaderKey = -1;

      //retry 5 times in case of lock
      int retryCount = 5;
      int retryCountActual = 0;
      while (retryCount > 0)
      {
        try
        {
          if (retryCountActual > 0)
            _log.Info(string.Format("retrying operation (retry count:{0})", retryCountActual));
          posQueueHeaderKey = _posQueueService.GetNextUnprocessedPosQueueHeaderKey();
          retryCount = -1;
        }
        catch (SqlException ex)
        {
          _log.Error(ex.Message, ex);
          if ((ex.Number != 1205) &&
              (ex.Number != 2))
            throw;
          retryCount--;
          retryCountActual++;
          if (retryCount == 0)
            throw;
          _log.Info("retry in 10 seconds...");
          Thread.Sleep(10000);
        }
      }
      return posQueueHeaderKey;
    }


    /// <summary>
    /// Blocks until TestConnection succeeds. On each failure it shows and logs the error, waits
    /// five seconds, resets and tests again, and passes an exception to ExceptionHandler at most
    /// once an hour. When at least one test failed, the restore time is shown and reported as an
    /// RcoException with code 0.
    /// </summary>
    private static void TestPosInterface()
    {
      PosMonitorMessage pmmsg = null;
      DateTime lastEmailSent = new DateTime(1900, 1, 1);

      ServiceResult serviceResult = _posInterface.TestConnection();
      bool posConnectionRestored = false;
      // Records when the first failed test happened, so the down time covers the whole outage and
      // not just the last retry.
      DateTime firstDateCouldNotConnect = DateTime.MinValue;

      while (!serviceResult.Successful)
      {
        if (firstDateCouldNotConnect == DateTime.MinValue)
          firstDateCouldNotConnect = DateTime.Now;

        if (serviceResult.Exception != null)
        {
          TimeSpan diffMinutes = DateTime.Now.Subtract(lastEmailSent);
          // lastEmailSent starts far in the past, so the first failure is reported immediately and
          // later ones only after more than 60 minutes.
          if (diffMinutes.TotalMinutes > 60)
          {
            TimeSpan newDiff = DateTime.Now.Subtract(firstDateCouldNotConnect);
            Exception exNew = new Exception(string.Format("{0} [down for {1:00}:{2:00}:{3:00}]",
              serviceResult.Exception.Message,
              newDiff.Hours, 
              newDiff.Minutes, 
              newDiff.Seconds), serviceResult.Exception);
            ExceptionHandler.Handle(exNew);
            lastEmailSent = DateTime.Now;
          }
        }
        string errMsg = string.Format("{0}", serviceResult.Exception.Message);
        pmmsg = new PosMonitorMessage(errMsg, Color.White, Color.Red);
        pmmsg.IsError = true;
        _posQueueService.LogToMonitor(pmmsg);
        _log.Error(serviceResult.Exception.Message);
        Thread.Sleep(5000);
        _posInterface.ResetConnection();
        serviceResult = _posInterface.TestConnection();
        // Set on every failed pass. It is true after the loop exactly when the first test failed,
        // which is what chooses the restore report below.
        posConnectionRestored = true;

      }
      if (posConnectionRestored)
      {
        TimeSpan diff = DateTime.Now.Subtract(firstDateCouldNotConnect);
        string autoMsg = string.Format("POS connection restored.  Was down for {0:00}:{1:00}:{2:00}",
          diff.Hours, diff.Minutes, diff.Seconds);
        pmmsg = new PosMonitorMessage(autoMsg, Color.White, Color.Green);
        pmmsg.IsError = true;
        _posQueueService.LogToMonitor(pmmsg);

        RcoException ex = new RcoException(autoMsg, 0);
        ExceptionHandler.Handle(ex);
      }
      else
      {
        pmmsg = new PosMonitorMessage(string.Format("POS connection is up."), Color.White, Color.Green);
      }
    }

    /// <summary>
    /// Reads every row of every table that FindBatchesToAutoApply returns and queues each batch as
    /// a POS update. When queuing succeeds, it stamps the on or off sent time on the batch header,
    /// saves the header through a NoTrack adapter, and writes an audit. Each row needs BatchId as
    /// int and Description and direction as strings, or the casts throw. _lastAutoApplyCheck is
    /// updated only when the whole pass completes.
    /// </summary>
    private static void ProcessAutoApplyBatches(ConsoleApp ca)
    {
      PosMonitorMessage pmmsg = null;
      int cntAutoApply = 0;


      ProductBatchService pbs = new ProductBatchService();
      DataSet ds = pbs.FindBatchesToAutoApply();
      foreach (DataTable dt in ds.Tables)
      {
        foreach (DataRow dr in dt.Rows)
        {
          int batchId = (int)dr["BatchId"];
          string description = (string)dr["Description"];
          string direction = (string)dr["direction"];

          // The positional arguments carry this program's name as user and workstation,
          // "AutoApply" as source, and the entry assembly name as calling application.
          ServiceResult sr = _posQueueService.CreatePosUpdateBatch(
            batchId,
            null,
            "PosUpdate", //user
            "PosUpdate", //workstation
            "AutoApply", //source
            null,    //IProgressReporter
            ca.Assembly.GetName().Name);  //called Application

          // A batch that could not be queued is not stamped as sent, so the next check tries it again.
          if (!sr.Successful)
          {
            pmmsg = new PosMonitorMessage(string.Format("Auto-apply of batch {0:n0} failed: {1}", batchId, sr.MessagesToString()), Color.White, Color.Red);
            pmmsg.IsError = true;
            _posQueueService.LogToMonitor(pmmsg);
            _log.Error(pmmsg.Text);
            continue;
          }

          pmmsg = new PosMonitorMessage(string.Format("Auto-applied batch {0:n0}: {1}.  Direction: {2}", batchId, description, direction), Color.White, Color.Blue);
          pmmsg.SignalRefresh = false;
          _posQueueService.LogToMonitor(pmmsg);
          _log.Info(pmmsg.Text);

          // Only headers that are found are stamped, audited and counted. A direction other than
          // "ON" or "OFF" stamps no time, but the header is still saved and audited and the batch
          // is counted.
          ProductBatchHeaderEntity pbh = pbs.GetByBatchId(batchId);
          if (!pbh.IsNew)
          {
            if (direction == "ON")
              pbh.AutoApplyOnSentTime = DateTime.Now;
            else if (direction == "OFF")
              pbh.AutoApplyOffSentTime = DateTime.Now;

            // A short-lived adapter on the NoTrack connection type saves the header and is
            // disposed at once.
            using (
              DataAccessAdapter adapter = CydeRex.Shared.Biz.Utils.NewAdapter(ConnectionType.Server, "NoTrack"))
            {
              adapter.SaveEntity(pbh);
            }

            pbs.Audit(batchId, "AutoApply", string.Format("Auto-applied for '{0}'", direction), "PosUpdate", "PosUpdate", ca.Assembly.GetName().Name);
            cntAutoApply++;
          }

        }
      }
      // cntAutoApply counts only batches whose header was found. Zero gives the idle message
      // without a monitor refresh, and more than zero asks the monitor to refresh.
      if (cntAutoApply == 0)
      {
        pmmsg = new PosMonitorMessage("No batches to auto-apply.", Color.Chocolate, Color.WhiteSmoke);
        pmmsg.SignalRefresh = false;
      }
      else
      {
        string msg = string.Format("{0:n0} batches auto-applied", cntAutoApply);
        pmmsg = new PosMonitorMessage(msg, Color.White, Color.Blue);
        pmmsg.SignalRefresh = true;
      }
      _posQueueService.LogToMonitor(pmmsg);

      _lastAutoApplyCheck = DateTime.Now;
    }

    /// <summary>
    /// Holds the NoTrack connection of the current header. DoWork replaces it for each header, and
    /// _appDbNoTrack wraps it.
    /// </summary>
    private static SqlConnection _cnNoTrack;

    /// <summary>
    /// Returns false once 60 minutes have passed since _startedTime. For example, a round ending 65
    /// minutes after start returns false and the program exits, while one ending at 59 minutes
    /// keeps it running.
    /// </summary>
    private static bool ShouldContinueRunning()
    {
      TimeSpan diff = DateTime.Now.Subtract(_startedTime);
      if (diff.TotalMinutes >= 60)
        return false;
      else
        return true;
    }


    /// <summary>
    /// Loads the header with its items, saves the start time, sends each item, then saves the stop
    /// time and reports throughput. An RcoException from an item escapes before the stop time is
    /// saved. Items whose fetched key is null are passed over.
    /// </summary>
    public static void ProcessPosBatch(int posQueueHeaderKey)
    {
      PosQueueHeaderEntity pqh = GetPosQueueHeaderEntity(posQueueHeaderKey);

      PosMonitorMessage pmmsg = new PosMonitorMessage(
        string.Format("Sending POS batch {0:n0} ({1:n0} items)", pqh.HeaderKey, pqh.PosQueueItem.Count),
                Color.White, Color.Blue);
      pmmsg.SignalRefresh = true;
      _posQueueService.LogToMonitor(pmmsg);
      _log.Debug(pmmsg.Text);

      pqh.ProcessStartTime = DateTime.Now;

      _posQueueService.SaveEntity(pqh, true);

      // counter is the item's position, skipped items included, and is used for the "n/total"
      // progress text. itemCnt counts only the items actually processed and feeds the
      // items-per-second rate.
      int counter = 0;
      int itemCnt = 0;
      foreach (PosQueueItemEntity pqi in pqh.PosQueueItem)
      {

        counter++;
        // An item whose fetched key is null is passed over without being sent and without being
        // counted in itemCnt.
        if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.PosQueueItemKey) == true)
          continue;

        string msg = string.Format("sending {0} ({1:g0}/{2:g0})",
          StringUtils.FormatUpc(pqi.Upc),
          counter,
          pqh.PosQueueItem.Count);
        _posQueueService.LogToMonitor(msg, Color.Green, Color.White);
        _log.Info(msg);

        ProcessOnePosQueueItem(pqi);


        itemCnt++;
      }

      pqh.ProcessStopTime = DateTime.Now;
      _posQueueService.SaveEntity(pqh, true);

      TimeSpan ts = pqh.ProcessStopTime.Subtract(pqh.ProcessStartTime);
      // For example, 120 items sent in 60 seconds gives 2.00 items/sec. The total in the message
      // is the full item count, including skipped items.
      double itemsPerSec = Convert.ToDouble(itemCnt) / ts.TotalSeconds;
      string msgComplete = string.Format("{0:n0} items sent in {1:00}:{2:00}:{3:00} ({4:n2} items/sec)  Source:{5}",
        pqh.PosQueueItem.Count,
        ts.Hours,
        ts.Minutes,
        ts.Seconds,
        itemsPerSec,
        pqh.Source);
      pmmsg = new PosMonitorMessage(msgComplete, Color.Blue, Color.White);
      pmmsg.IsError = true;
      pmmsg.SignalRefresh = true;
      _posQueueService.LogToMonitor(pmmsg);
      _log.Info(pmmsg.Text);

      // Clearing and disposing the loaded item collection releases the entities before the header
      // reference is dropped.
      pqh.PosQueueItem.Clear();
      pqh.PosQueueItem.Dispose();
      pqh = null;
    }

    /// <summary>
    /// Prices one queued UPC and sends it to the POS, recording the outcome on the queue item. It
    /// tries, in order: product missing (delete from the POS), "MODEL UPC" (not sent), not PosValid
    /// (delete and mark sent), missing register, store or "N" price record (DataFix audit), and no
    /// pricing row. Then it picks the batch or normal price, saves the "C" price, adjusts
    /// discountable control, collects linked UPCs and sends them and the item. RcoException is
    /// rethrown. Any other exception is logged and marks the item failed.
    /// </summary>
    public static void ProcessOnePosQueueItem(PosQueueItemEntity pqi)
    {
      StringBuilder sbStatus = new StringBuilder();
      ProductEntity p = null;
      Register4680Entity r4680 = null;
      ProductStoreEntity ps = null;
      ProductPriceEntity pp = null;
      string upc = string.Empty;

      try
      {
        // The start time is saved before any lookup, so an item that fails later still shows that
        // it was picked up.
        pqi.ProcessStartTime = DateTime.Now;
        _posQueueService.SaveEntity(pqi, false);
        pqi.Fields.State = SD.LLBLGen.Pro.ORMSupportClasses.EntityState.Fetched;

        upc = pqi.Upc;
        p = _prodService.GetProductByUpcWithAllDetails(upc);

        // If product does not exist then remove from POS
        if (p.IsNew == true)
        {
          string msg = string.Format("{0} is not on file.  Removed from front end.",
            upc);

          ServiceResult pos_sr = _posInterface.DeleteItem(pqi.Upc);
          pqi.ProcessStatus = pos_sr.MessagesToString();
          pqi.Successful = true;
          pqi.ProcessStopTime = DateTime.Now;
          _posQueueService.SaveEntity(pqi);

          PosMonitorMessage pmmsg = new PosMonitorMessage(msg, Color.White, Color.Red);
          pmmsg.IsError = true;
          _posQueueService.LogToMonitor(pmmsg);

          return;
        }

        // If product exists but its description is "Model UPC" then do not send to POS
        if (p.BrandItemDescription.ToUpper() == "MODEL UPC")
        {
          string msg = string.Format("{0} not sent because description is 'MODEL UPC'",
            StringUtils.FormatUpc(upc));
          pqi.ProcessStatus = msg;
          pqi.Successful = false;
          pqi.ProcessStopTime = DateTime.Now;
          _posQueueService.SaveEntity(pqi);

          PosMonitorMessage pmmsg = new PosMonitorMessage(msg, Color.White, Color.Red);
          pmmsg.IsError = true;
          _posQueueService.LogToMonitor(pmmsg);

          _appDb.Audit.Insert(new Audit()
          {
            AuditType = AuditType.DataFix,
            AuditAction = "DataFix",
            Key1 = p.Upc,
            RowDescr = msg,
            AppUser = pqi.PosQueueHeader.LoginName,
            StoreId = StoreNumber
          });
          
          return;
        }

        //get ProductStore record for WIC
        ps = _prodService.GetProductStoreEntity(p, StoreNumber);

        //if item is no longer posValid, then remove it from the register
        if (ps.Posvalid == false)
        {
          //remove it from POS
          ServiceResult serviceResult = _posInterface.DeleteItem(pqi.Upc);
          if (serviceResult.Successful == false)
          {
            pqi.ProcessStatus = serviceResult.MessagesToString();
            pqi.Successful = false;
            pqi.ProcessStopTime = DateTime.Now;
            _posQueueService.SaveEntity(pqi);

            PosMonitorMessage pmmsg = new PosMonitorMessage(serviceResult.MessagesToString(), Color.White, Color.Red);
            pmmsg.IsError = true;
            _posQueueService.LogToMonitor(pmmsg);

            return;
          }

          string msg = string.Format("{0} is not PosValid.  Removed from front end.",
            upc);

          if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.BatchId) == false)
          {
            ServiceResult markSentResult = _appDbNoTrack.ProductBatchDetail.MarkSent(pqi.Batchid, pqi.Upc);

            sbStatus.Append(markSentResult.MessagesToString());

          }

          pqi.ProcessStatus = msg;
          pqi.Successful = true;
          pqi.ProcessStopTime = DateTime.Now;
          _posQueueService.SaveEntity(pqi);

          PosMonitorMessage pmmsg2 = new PosMonitorMessage(msg, Color.White, Color.Red);
          pmmsg2.IsError = true;
          _posQueueService.LogToMonitor(pmmsg2);

          return;
        }

        //Retrieve Normal price record
        List<int> matchingIndexes = p.ProductPrice.FindMatches(new PredicateExpression(ProductPriceFields.PriceType == "C"));
        if (matchingIndexes.Count > 0)
          pp = p.ProductPrice[matchingIndexes[0]];
        else
          pp = new ProductPriceEntity("C", StoreNumber, upc);

        if (p.Register4680.Count == 0)
        {
          string msg = string.Format("Register4680 not found for {0}", StringUtils.FormatUpc(upc));
          pqi.ProcessStatus = msg;
          pqi.Successful = false;
          pqi.ProcessStopTime = DateTime.Now;
          _posQueueService.SaveEntity(pqi);

          PosMonitorMessage pmmsg2 = new PosMonitorMessage(msg, Color.White, Color.Red);
          pmmsg2.IsError = true;
          _posQueueService.LogToMonitor(pmmsg2);

          _appDb.Audit.Insert(new Audit()
          {
            AuditType = AuditType.DataFix,
            AuditAction = "DataFix",
            Key1 = p.Upc,
            RowDescr = msg,
            AppUser = pqi.PosQueueHeader.LoginName,
            StoreId = StoreNumber
          });


          return;
        }
        if (p.ProductStore.Count == 0)
        {
          string msg = string.Format("ProductStore not found for {0}", StringUtils.FormatUpc(upc));
          pqi.ProcessStatus = msg;
          pqi.Successful = false;
          pqi.ProcessStopTime = DateTime.Now;
          _posQueueService.SaveEntity(pqi);

          PosMonitorMessage pmmsg2 = new PosMonitorMessage(msg, Color.White, Color.Red);
          pmmsg2.IsError = true;
          _posQueueService.LogToMonitor(pmmsg2);

          _appDb.Audit.Insert(new Audit()
          {
            AuditType = AuditType.DataFix,
            AuditAction = "DataFix",
            Key1 = p.Upc,
            RowDescr = msg,
            AppUser = pqi.PosQueueHeader.LoginName,
            StoreId = StoreNumber
          });


          return;
        }

        //Retrieve Deal price record
        ProductPriceEntity dp = _prodService.GetProductPriceEntity(p, "N", StoreNumber);

        //Retrieve any existing Register4680 info
        r4680 = p.Register4680[0];

        //If normal price record does not exist
        if (dp.IsNew == true)
        {
          string msg = string.Format("{0} normal price is missing.",
            StringUtils.FormatUpc(upc));
          pqi.ProcessStatus = msg;
          pqi.Successful = false;
          pqi.ProcessStopTime = DateTime.Now;
          _posQueueService.SaveEntity(pqi);

          PosMonitorMessage pmmsg2 = new PosMonitorMessage(msg, Color.White, Color.Red);
          pmmsg2.IsError = true;
          _posQueueService.LogToMonitor(pmmsg2);

          _appDb.Audit.Insert(new Audit()
          {
            AuditType = AuditType.DataFix,
            AuditAction = "DataFix",
            Key1 = p.Upc,
            RowDescr = msg,
            AppUser = pqi.PosQueueHeader.LoginName,
            StoreId = StoreNumber
          });


          return;
        }

        //check if item is on a batch
        string batchSR = null;
        // When the item came from a batch and its detail row exists, the detail is marked sent
        // here, before the register update below. The result text is appended to the final status.
        if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.BatchId) == false)
        {
          ProductBatchDetail pbd = _appDb.ProductBatchDetail.Get(pqi.Batchid, pqi.Upc);

          if (pbd != null)
          {
            ServiceResult batchResult = _appDbNoTrack.ProductBatchDetail.MarkSent(pqi.Batchid, pqi.Upc);

            batchSR = batchResult.MessagesToString();

          }
        }

        //Retrieve Batch recordset
        string priceType = "";
        // Defaults that survive when the normal-price branch is taken: promoCode stays 0 and
        // couponUpc stays null, which clears the store coupon later on.
        decimal price = 0;
        short dealQty = 0;
        decimal dealPrice = 0;
        byte multiPriceGroup = 0;
        string couponUpc = null;
        short promoCode = 0;
        decimal scanPrice = 0.0M;
        DataTable dtBatch = null;

        //we might have more time than expected to get here because the item might be locked in the database.
        //this is typical because we have a batch of items we are going to apply to the POS, but the app is also
        //allowing updates to running batches.  The running batches might already be trying to send the item to POS
        //so we must wait a while.  I can't imagine a scenario where sitting here for 5 minutes is acceptable, if we
        //reach 5 minutes, we throw which writes to the Errorlog
        DateTime timeout = DateTime.Now.AddMinutes(5);

        //retry 5 times in case of lock
        int retryCount = 5;
        int retryCountActual = 0;
        // Up to five attempts with 30-second waits. Four waits add two minutes, so the five-minute
        // deadline cuts the retries short only when the queries themselves take about three
        // minutes in all.
        while (retryCount > 0)
        {
          try
          {
            if (retryCountActual > 0)
              _log.Info(string.Format("retrying operation (retry count:{0})", retryCountActual));
            dtBatch = _storeProdService.FindLowestPriceByUpc(upc);
            retryCount = -1;
          }
          catch (SqlException ex)
          {
            _log.Error(ex.Message, ex);
            // Only deadlock (1205) and timeout (-2) are retried here; any other SQL error is
            // rethrown at once. The last retry's error is rethrown too, and the loop stops early
            // and rethrows once the five-minute deadline above has passed, even with retries left.
            if ((ex.Number != 1205) &&
                (ex.Number != -2))
              throw;
            retryCount--;
            retryCountActual++;

            if (DateTime.Now > timeout || retryCount == 0)
              throw;

            _log.Debug("retry in 30 seconds...");
            Thread.Sleep(30000);
          }
        }
        using (dtBatch)
        {
          // No pricing row means neither a batch price nor a normal price can be chosen, so the
          // item fails with a DataFix audit.
          if (dtBatch.Rows.Count == 0)
          {
            string msg = string.Format("Unable to determine pricing for {0}", StringUtils.FormatUpc(upc));
            pqi.ProcessStatus = msg;
            pqi.Successful = false;
            pqi.ProcessStopTime = DateTime.Now;
            _posQueueService.SaveEntity(pqi);

            PosMonitorMessage pmmsg2 = new PosMonitorMessage(msg, Color.White, Color.Red);
            pmmsg2.IsError = true;
            _posQueueService.LogToMonitor(pmmsg2);

            _appDb.Audit.Insert(new Audit()
            {
              AuditType = AuditType.DataFix,
              AuditAction = "DataFix",
              Key1 = upc,
              RowDescr = msg,
              AppUser = pqi.PosQueueHeader.LoginName,
              StoreId = StoreNumber
            });


            return;
          }


          // Only the first row returned is used.
          DataRow dr = dtBatch.Rows[0];

          bool noNormalPrice = false;

          // dp is replaced by the first "N" record in the product's loaded price collection. When
          // that collection has none, dp keeps the record from the earlier service call and
          // noNormalPrice is set.
          matchingIndexes = p.ProductPrice.FindMatches(new PredicateExpression(ProductPriceFields.PriceType == "N"));
          if (matchingIndexes.Count > 0)
            dp = p.ProductPrice[matchingIndexes[0]];
          else
            noNormalPrice = true;

          // A null batchid in the pricing row means no batch applies, so the normal price is used.
          // A product whose loaded prices hold no "N" record fails here instead.
          if (dr["batchid"] == DBNull.Value)
          {

            //check for no batch in progress and item not on any batches ever
            if (noNormalPrice == true)  //item not on any batches at all
            {
              {
                string msg = string.Format("Normal price not found for {0}", StringUtils.FormatUpc(upc));
                pqi.ProcessStatus = msg;
                pqi.Successful = false;
                pqi.ProcessStopTime = DateTime.Now;
                _posQueueService.SaveEntity(pqi);

                PosMonitorMessage pmmsg2 = new PosMonitorMessage(msg, Color.White, Color.Red);
                pmmsg2.IsError = true;
                _posQueueService.LogToMonitor(pmmsg2);

                _appDb.Audit.Insert(new Audit()
                {
                  AuditType = AuditType.DataFix,
                  AuditAction = "DataFix",
                  Key1 = upc,
                  RowDescr = msg,
                  AppUser = pqi.PosQueueHeader.LoginName,
                  StoreId = StoreNumber
                });

                return;
              }
            }

            sbStatus.Append(", normal price");
            priceType = dp.PriceMethod;
            price = dp.Price;
            dealQty = dp.DealQty;
            // A deal quantity of 0 is treated as 1 so the division below cannot be by zero. For
            // example, price 3.00 with quantity 3 gives a scan price of 1.00.
            if (dealQty == 0)
              dealQty = 1;
            dealPrice = dp.DealPrice;
            multiPriceGroup = dp.MultiPriceGroup;
            scanPrice = price / dealQty;

          }
          else
          {
            // Batch branch: batch_multiple must be a non-null short, batch_multi_price_group a
            // non-null byte and batch_promo_code a non-null short, or the casts throw. scanPrice
            // stays 0 unless scan_price is present.
            sbStatus.AppendFormat(", from batchid {0:n0}", dr["batchid"]);
            priceType = (string)dr["batch_price_method"];
            price = (decimal)dr["batch_price"];
            dealQty = (short)dr["batch_multiple"];
            if (dealQty == 0)
              dealQty = 1;
            dealPrice = 0;
            if (dr["batch_deal_price"] != DBNull.Value)
              dealPrice = (decimal)dr["batch_deal_price"];
            multiPriceGroup = (byte)dr["batch_multi_price_group"];
            promoCode = (short)dr["batch_promo_code"];
            if (dr["coupon_upc"] != DBNull.Value)
              couponUpc = (string)dr["coupon_upc"];
            if (dr["scan_price"] != DBNull.Value)
              scanPrice = (decimal)dr["scan_price"];
          }
        }

        //to determine if the normal price changes, apply the items discount to the old normal price
        //we must do this before assigning any values from the batch.
        if (ps.Wic == true)
        {
          // pp still holds the stored "C" values at this point. For example, an old price of 5.00
          // for 2 gives 2.50, and a new scan price of 2.75 differs, so a WIC audit is written with
          // both values.
          decimal oldScanPrice = MathUtils.SafeDivide(pp.Price, pp.DealQty, 2);
          if (scanPrice != oldScanPrice)
          {
            _appDb.Audit.Insert(new Audit()
            {
              AuditType = AuditType.DataFix,
              AuditAction = "WIC",
              Key1 = upc,
              ColName = "UnitPrice",
              NewVal = string.Format("{0:n2}", scanPrice),
              OldVal = string.Format("{0:n2}", oldScanPrice),
              AppUser = pqi.PosQueueHeader.LoginName,
              HostName = Environment.MachineName,
              StoreId = StoreNumber,
              RowDescr = string.Format("Normal Price: {0}/{1:n2}", dp.DealQty, dp.Price)
            });
          }
        }

        // The chosen values overwrite the "C" record, which is saved with the entry assembly's
        // name as audit source.
        pp.PriceMethod = priceType;
        pp.Price = price;
        pp.DealQty = dealQty;
        pp.DealPrice = dealPrice;
        pp.MultiPriceGroup = multiPriceGroup;
        pp.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
        _prodService.SaveEntity(pp);

        // Discountable control applies only when the item came from a batch whose header exists,
        // has UnifyDiscTracking and BatchTypeKey set, and has ShowInProcessItemUpdates equal to 1.
        if (pqi.TestOriginalFieldValueForNull(PosQueueItemFieldIndex.BatchId) == false)
        {
          ProductBatchHeaderEntity pbh = _prodBatchService.GetByBatchId(pqi.Batchid);
          if (!pbh.IsNew)
          {
            if ((pbh.TestCurrentFieldValueForNull(ProductBatchHeaderFieldIndex.UnifyDiscTracking) == false) &&
                (pbh.TestCurrentFieldValueForNull(ProductBatchHeaderFieldIndex.BatchTypeKey) == false))
            {
              if (pbh.ShowInProcessItemUpdates == 1)
              {
                bool applyDiscountable = false;
                bool turnOffDiscountable = false;

                // Check batch dates
                if (pbh.EndDate < DateTime.Today)  // batch ends in the past
                {
                  applyDiscountable = true;
                  turnOffDiscountable = true;
                }
                else if (pbh.StartDate <= DateTime.Today)   // batch contains today's date
                {
                  applyDiscountable = true;
                  turnOffDiscountable = false;

                  // Is item in batch today?
                  ProductBatchDetailEntity pbd = _prodBatchService.GetDetailByBatchIdUpc(pbh.BatchId, upc);

                  if (pbd.IsNew)
                    turnOffDiscountable = true;
                }

                if (applyDiscountable & !turnOffDiscountable)
                {
                  // Get batch detail item setting
                  ProductBatchDetailStore pbdsControl = 
                    _appDb.ProductBatchDetailStore.Get(pbh.BatchId, StoreNumber, upc);

                  // Is the product discountable?                                       
                  if (r4680.Discountable == true && pbdsControl == null)
                  {
                    if (pbdsControl == null)
                    {
                      // Item is being controlled by UNification and it is discountable,
                      // therefore it should not be.  Add to pbds to record original state.
                      _appDb.ProductBatchDetailStore.Insert(new ProductBatchDetailStore()
                      {
                        BatchId = pbh.BatchId,
                        StoreId = StoreNumber,
                        Upc = upc,
                        EnableDiscountableAtBatchEnd = true
                      });
                    }

                    sbStatus.Append(", Discountable turned off");
                    r4680.Discountable = false;
                    r4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
                    _prodService.SaveEntity(r4680, true); //ensure the save so the compare is correct when we upload at the end of this method

                  }
                  else if (pbdsControl == null)
                  {
                    // Create pbds entry even for discounts that are off prior
                    // to turning controls on to keep it in-sync with the POS
                    _appDb.ProductBatchDetailStore.Insert(new ProductBatchDetailStore()
                    {
                      BatchId = pbh.BatchId,
                      StoreId = StoreNumber,
                      Upc = upc,
                      EnableDiscountableAtBatchEnd = false
                    });                    
                  }
                }
                else   // !applyDiscountable || turnOffDiscountable
                {
                  // Is the product NOT discountable OR 
                  // will the batch end today or in the past?
                  if (turnOffDiscountable && r4680.Discountable == false)
                  {
                    // Check whether active control batches exists having the same 
                    // product and as a result the Discountable flag should have been
                    // turned off and should be managed by batch.Else the discountable
                    // flag should be managed by non-active batches turn back on or off.
                    if (_prodBatchService.CheckActiveControlDiscountableBatchExists(upc))
                    {
                      sbStatus.Append(", No active ControlDiscount batches, Discountable remains as-is");
                    }
                    else
                    {
                      // Get batch detail item setting
                      ProductBatchDetailStore pbdsControl =
                        _appDb.ProductBatchDetailStore.Get(pbh.BatchId, StoreNumber, upc);
                      // The stored row decides whether Discountable goes back on. The row is then
                      // deleted in either case, so a later pass finds no row for this batch, store
                      // and UPC.
                      if (pbdsControl != null)
                      {
                        if (pbdsControl.EnableDiscountableAtBatchEnd)
                        {
                          sbStatus.Append(", Discountable restored to ON");

                          // Turn on Discountable
                          r4680.Discountable = true;
                          r4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
                          _prodService.SaveEntity(r4680, true); //ensure the save so the compare is correct when we upload at the end of this method
                        }

                        // Remove ProductBatchDetailStore regardless EnableDiscountableAtBatchEnd
                        // This helps to overcome any POS crash if any
                        _appDb.ProductBatchDetailStore.Delete(pbdsControl);
                      }
                      else
                      {
                        // Since ProductBatchDetailStore record creation happened recently
                        // this will happen for batches which are currently running
                        // with legacy mode, just turn on Discountable as applicable.
                        sbStatus.Append(", Discountable turned on (legacy mode)");

                        // Turn on Discountable
                        r4680.Discountable = true;
                        r4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
                        _prodService.SaveEntity(r4680, true);
                      }
                    }
                  }        
                }
              }
            }
          }
        }

        //Build 4680 record if not a coupon or deposit
        if ((p.ProductType != "6") &&
            (p.ProductType != "7"))
        {
          r4680.UserData1 = promoCode;


          r4680.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
          _prodService.SaveEntity(r4680, true); //ensure the save so the compare is correct when we upload at the end of this method


        }

        ProductPriceEntity ppCoupon = null;
        //If coupon UPC supplied, create associated coupon ProductPrice record and link it to the 4680 record
        if (couponUpc != null)
        {
          ps.CouponUpc = couponUpc;
        }
        else
          ps.SetNewFieldValue((int)ProductStoreFieldIndex.CouponUpc, null);

        ps.AuditSource = Assembly.GetEntryAssembly().GetName().Name;
        _prodService.SaveEntity(ps);

        //copy pricing records for any linked UPCs
        List<string> upcsToLink = GetCouponLinksRecursively(couponUpc);
        foreach (string couponToLink in upcsToLink)
        {
          sbStatus.AppendFormat(", LINK->{0}:", StringUtils.Right(couponToLink, 5));
          ppCoupon = _prodService.GetProductPriceEntity(couponToLink, "N");
          sbStatus.AppendFormat("{0:n2},{1},Limit {2:n0}", ppCoupon.Price, ppCoupon.PriceMethod, ppCoupon.DealQty);
        }

        //If link is for discountable product, allow the POS to do the work
        if (r4680.LinkCode > 0)
        {
          upcsToLink.Add(StringUtils.ExpandUpc(string.Format("{0}", r4680.LinkCode)));
          sbStatus.AppendFormat(", link code {0}", r4680.LinkCode);
        }

        //if item is deposit primary in UserData2, then include the linked item in the pricing updates
        //we don't expect item to have a linkcode.
        if ((r4680.UserData2 > 0) && (p.ProductType != "6") &&
                                     (p.ProductType != "7"))
        {
          bool depositWorked = true;
          string upcDeposit = StringUtils.ExpandUpc(r4680.UserData2.ToString());

          ProductEntity pDep = _prodService.GetProductByUpc(upcDeposit);
          if (pDep.IsNew)
          {
            depositWorked = false;
            string errMsg = string.Format("Deposit code {0} not on file",
              StringUtils.FormatUpc(upcDeposit));
            pqi.ProcessStatus = errMsg;
            pqi.Successful = false;
            pqi.ProcessStopTime = DateTime.Now;
            _posQueueService.SaveEntity(pqi);

            PosMonitorMessage pmmsg2 = new PosMonitorMessage(errMsg, Color.White, Color.Red);
            pmmsg2.IsError = true;
            _posQueueService.LogToMonitor(pmmsg2);
            return;
          }

          
          ProductPriceEntity ppDeposit = _prodService.GetProductPriceEntity(upcDeposit, "N");
          if (ppDeposit.IsNew)
          {
            depositWorked = false;
            string errMsg = string.Format("Missing price for deposit code {0}",
              StringUtils.FormatUpc(upcDeposit));
            pqi.ProcessStatus = errMsg;
            pqi.Successful = false;
            pqi.ProcessStopTime = DateTime.Now;
            _posQueueService.SaveEntity(pqi);

            PosMonitorMessage pmmsg2 = new PosMonitorMessage(errMsg, Color.White, Color.Red);
            pmmsg2.IsError = true;
            _posQueueService.LogToMonitor(pmmsg2);
            return;
          }
          

          if (depositWorked == true)
          {
            upcsToLink.Add(StringUtils.ExpandUpc(r4680.UserData2.ToString()));
            sbStatus.AppendFormat(", linked item {0} included", r4680.UserData2);
          }
          else
          {
            sbStatus.AppendFormat(", deposit link {0} not setup correctly", r4680.UserData2);
          }
        }

        // For types "6" and "7" with UserData1 above 0, the link code UPC is also added to the
        // list.
        if ((r4680.UserData1 > 0) && ((p.ProductType == "6") ||
                                      (p.ProductType == "7")))
        {
          if (r4680.LinkCode > 0)
          {
            upcsToLink.Add(StringUtils.ExpandUpc(r4680.LinkCode.ToString()));
            sbStatus.AppendFormat(", link {0}", r4680.LinkCode);
          }
        }

        //copy NEW pricing records to CURRENT pricing records (for POS only!!)
        foreach (string s in upcsToLink)
          _prodService.CopyProductPriceRecord(s, "N", "C");


        //APPLY PRODUCT TO POS, AND UPDATE PRODUCTPRICE FOR ANY LINKED ITEMS
        foreach (string s in upcsToLink)
          UpdatePOS(s);

        //APPLY PRODUCT TO POS
        ServiceResult itemResult = UpdatePOS(pqi.Upc);
        if (itemResult.Messages.Count > 0)
          sbStatus.AppendFormat(", {0}", itemResult.MessagesToString());


        if (string.IsNullOrEmpty(batchSR) == false)
          sbStatus.Append(batchSR);

        string strSbStatus = string.Format("PM:{0}, Price:{1:n2}, DealQty:{2:n0}, DealPrice:{3:n2}, MPGroup:{4:n0}{5}",
          priceType, price, dealQty, dealPrice, multiPriceGroup, sbStatus.ToString());

        _log.Debug(strSbStatus);

        // The status is cut to its first 255 characters before being stored.
        if (strSbStatus.Length > 255)
          strSbStatus = StringUtils.Left(strSbStatus, 255);
        pqi.ProcessStatus = strSbStatus;

        pqi.Successful = true;
        pqi.ProcessStopTime = DateTime.Now;
        _posQueueService.SaveEntity(pqi);


      }
      catch (RcoException)
      {
        throw;
      }
      catch (Exception ex)
      {
        // Line breaks are removed from the monitor text. The stored status is the first 255
        // characters of the original message.
        string msg = string.Format("Error Sending {0} ({1})", StringUtils.FormatUpc(pqi.Upc), ex.Message).Replace(Environment.NewLine, "");
        Exception newex = new Exception(msg, ex);
        _log.Error(newex);
        ExceptionHandler.Handle(newex);
        pqi.ProcessStatus = ex.Message.Substring(0, Math.Min(ex.Message.Length, 255));
        pqi.Successful = false;
        pqi.ProcessStopTime = DateTime.Now;
        _posQueueService.SaveEntity(pqi);

        PosMonitorMessage pmmsg2 = new PosMonitorMessage(msg, Color.White, Color.Red);
        pmmsg2.IsError = true;
        _posQueueService.LogToMonitor(pmmsg2);
      }
      finally
      {
        //methods above will auto refresh any entities already in memory.
        //previous changes will be lost or record has bad status if not cleared here
        r4680 = null;          
        ps = null;
        pp = null;

        // p is still null here if the lookup above threw; there is nothing of it to clear then.
        if (p != null)
        {
          p.Register4680.Clear();
          p.Register4680.Dispose();
          p.ProductPrice.Clear();
          p.ProductPrice.Dispose();
          p.ProductStore.Clear();
          p.ProductStore.Dispose();
        }
        p = null;
      }
    }

    /// <summary>
    /// Follows register link codes starting from the coupon and returns the coupon first, then each
    /// linked UPC in order. It stops at a missing register record, a link code of 0, or a UPC
    /// already in the list. For example, if A links to B and B links back to A, the result is [A,
    /// B]. A null or empty coupon gives an empty list.
    /// </summary>
    private static List<string> GetCouponLinksRecursively(string coupon)
    {
      List<string> upcsToLink = new List<string>();
      if (!String.IsNullOrEmpty(coupon))
      {
        upcsToLink.Add(coupon);
        string current = coupon;
        while (true)
        {
          Register4680Entity r4680 = _prodService.GetRegister4680Entity(current);
          if (r4680.IsNew || r4680.LinkCode == 0)
          {
            break;
          }
          current = StringUtils.ExpandUpc(r4680.LinkCode.ToString());
          if (upcsToLink.Contains(current))
          {
            break;
          }
          upcsToLink.Add(current);
        } 
      }
      return upcsToLink;
    }
    /// <summary>
    /// Reloads the product with all details, so the register receives the values saved earlier in
    /// this run. It reopens the item files if they are closed, sends the update with the shared
    /// queue service and AppDb, and then clears and disposes the loaded collections.
    /// </summary>
    private static ServiceResult UpdatePOS(string upc)
    {
      ServiceResult itemResult = null;

      ProductEntity p = _prodService.GetProductByUpcWithAllDetails(upc);
      if (!_posInterface.IsItemFileOpen)
        _posInterface.OpenItemFiles();


      itemResult = _posInterface.UpdateItem(p, _posQueueService, _appDb);

      p.Register4680.Clear();
      p.Register4680.Dispose();
      p.ProductPrice.Clear();
      p.ProductPrice.Dispose();
      p.ProductStore.Clear();
      p.ProductStore.Dispose();
      return (itemResult);
    }

  }
}
