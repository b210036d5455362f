/*
 * Pulls reclaim-flag changes from an HTTP service and writes them into the SMI column of
 * SupplierProduct, using a version number kept in a JSON file to ask only for changes since the
 * last run. Main gets the mutex and rejects the CSS store type, then calls DoWork. DoWork reads
 * the saved version. When it is zero, DoWork first resets SMI to 'N' for suppliers 1–7. It then
 * requests changes since that version, applies each item as an update and saves the returned
 * version. The new version is written only after every update succeeds, so a failed run asks for
 * the same version again next time.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;
using System.Net;
using System.Threading;

using CTS.Common;
using Dapper;

using NLog;

using ServiceStack.Text;

namespace CydeRex
{
    class Program
    {
        static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// JSON body deserialized by ServiceStack; DataVer is the version to store and send on the
        /// next request.
        /// </summary>
        class ReclaimFlagsResponse
        {
            public int DataVer { get; set; }
            public List<ReclaimFlagItem> Items { get; set; }
        }
        class ReclaimFlagItem
        {
            public int da { get; set; }
            public string oc { get; set; }
            public string rf { get; set; }
        }
        /// <summary>
        /// Persisted as ReclaimFlag.json; a missing file reads as DataVer 0.
        /// </summary>
        class State
        {
            public int DataVer { get; set; }
        }

        static int Main(string[] args)
        {
            try
            {
                using (var app = new ConsoleApp(args))
                {
                    // If AcquireMutex returns false, the program exits with -1 without touching
                    // data.
                    if (!app.AcquireMutex()) return -1;
                    if (Settings.Licensing.StoreType == StoreType.CSS)
                    {
                        _log.Error("This program only works for 'SS' or 'HQ'");
                        return -1;
                    }
                    return DoWork();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
                return -1;
            }
        }

        static int DoWork()
        {
            int errorCode = 0;
            try
            {
                var state = ReadState();
                // Version 0 means there was no earlier saved run, so all flags are reset before
                // the first pull applies changes on top.
                if (state.DataVer == 0) TurnOffAll();

                var changes = GetChanges("001", state.DataVer);
                // Null means the request or parse failed; exit code stays 0 and the state file is
                // left untouched.
                if (changes == null) return 0;

                if (changes.Items.Count > 0) SaveChanges(changes);
                else _log.Debug("no changes found");

                // The version advances even when there are no items.
                state.DataVer = changes.DataVer;
                SaveState(state);
            }
            catch (Exception ex)
            {
                _log.Error(ex);
                ExceptionHandler.Handle(ex);
                errorCode = -1;
            }
            return errorCode;
        }

        static ReclaimFlagsResponse GetChanges(string facId, int dataVer)
        {
            ReclaimFlagsResponse rsp = null;

            var host = ConfigurationManager.AppSettings["BaseUrl"];
            var url = string.Format("{0}/reclaimflags/{1}/{2:g0}", host, facId, dataVer);
            _log.Debug("requesting changes from {0}", url);

            try
            {
                var req = (HttpWebRequest)WebRequest.Create(url);
                req.Proxy = null;
                req.Method = "GET";
                req.ContentType = "text/plain; charset=utf-8";
                // HTTP 1.0 without keep-alive or proxy; the 300000 ms timeout is five minutes.
                req.ProtocolVersion = HttpVersion.Version10;
                req.KeepAlive = false;
                req.Timeout = 300000;

                using (var rspd = (HttpWebResponse)req.GetResponse())
                {
                    if (rspd == null)
                    {
                        _log.Error("no response");
                        return null;
                    }
                    if (rspd.StatusCode != HttpStatusCode.OK)
                    {
                        _log.Error("{0}, {1}", (int)rspd.StatusCode, rspd.StatusCode.ToString());
                        return null;
                    }
                    _log.Debug("{0}-{1}", (int)rspd.StatusCode, rspd.StatusCode.ToString());

                    using (var stream = rspd.GetResponseStream())
                    {
                        rsp = JsonSerializer.DeserializeFromStream<ReclaimFlagsResponse>(stream);
                    }
                }
                // If the body has no Items, this line throws and the general catch returns null.
                _log.Debug("{0:n0} changes found, DataVer={1:g0}", rsp.Items.Count, rsp.DataVer);
                return rsp;
            }
            catch (WebException ex)
            {
                _log.Error("Network error accessing " + url + ": " + ex.Message);
                _log.ErrorException("", ex);
                return null;
            }
            catch (Exception ex)
            {
                _log.ErrorException("General error", ex);
                return null;
            }
        }

        static string GetStatePath()
        {
            return Path.Combine(PathUtils.GetCommonAppDataPath(), "ReclaimFlag.json");
        }

        static State ReadState()
        {
            var statePath = GetStatePath();

            // A missing file gives DataVer 0, which makes DoWork call TurnOffAll.
            if (!File.Exists(statePath)) return new State();

            var txt = File.ReadAllText(statePath);
            return JsonSerializer.DeserializeFromString<State>(txt);
        }

        static void SaveChanges(ReclaimFlagsResponse changes)
        {
            using (var conn = App.Instance.Connection.NewConnection("ReclaimFlg"))
            {
                // SMI<>@p3 skips rows that already hold the value, so they are not rewritten.
                var sql = @"update SupplierProduct set SMI=@p3 WHERE SupplierId=@p1 and SupplierSku=@p2 AND SMI<>@p3";
                var n = 0;
                foreach (ReclaimFlagItem ch in changes.Items)
                {
                    // SupplierId comes from integer division: da 1234 gives "12". Each item is its
                    // own statement with no transaction, so a failure partway leaves the earlier
                    // rows updated and the state unsaved.
                    conn.Execute(sql, new 
                    { 
                        p1 = string.Format("{0:g0}", ch.da / 100), 
                        p2 = CTS.Common.StringUtils.ExpandSku(ch.oc), 
                        p3 = ch.rf 
                    });
                    n++;
                    // Progress is logged every 100 items, and the final total is logged after the
                    // loop.
                    if ((n % 100) == 0) _log.Debug("{0:n0} changes processed", n);
                }
                _log.Debug("{0:n0} changes processed", n);
            }
        }

        static void SaveState(State state)
        {
            var statePath = GetStatePath();
            var s = JsonSerializer.SerializeToString<State>(state);
            // Replaces the whole file with the serialized state.
            File.WriteAllText(statePath, s);
            _log.Debug("saved state to {0}, DataVer={1}", statePath, state.DataVer);
        }

        static void TurnOffAll()
        {
            _log.Debug("turning off all reclaim flags for Harborline suppliers 1-7");

            // Opens its own connection, with ApplicationName prefixed "[NoTrack]", rather than the
            // shared factory used by SaveChanges.
            var cb = new SqlConnectionStringBuilder(App.Instance.Connection.AppConnectString);
            cb.ApplicationName = "[NoTrack]" + App.Instance.EntryAssemblyName;
            using (var conn = new SqlConnection(cb.ToString()))
            {
                var sql = @"update SupplierProduct set SMI='N' WHERE SupplierId IN (1,2,3,4,5,6,7) AND SMI NOT IN ('N')";
                // The 3600-second command timeout allows for a long bulk update across seven
                // suppliers.
                conn.Execute(sql, commandTimeout: 3600);
            }

            _log.Debug("done");
        }
    }
}
