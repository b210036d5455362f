/*
 * Copies transaction-log files from point-of-sale machines into a local staging folder, skipping
 * any file already staged or already zipped in the archive. Main takes a mutex through ConsoleApp
 * and runs DoWork, which picks the staging folder by licensed store type. A chain server loads the
 * store configs and pulls files from every store not marked offline over FTP through ProcessSite.
 * Other store types purge old local files matching the configured filespec and then pull files
 * through RcoFileManager. Both paths download into a temp file, copy it into staging and stamp the
 * copy with the remote modification time.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CTS.Common;
using EnterpriseDT.Net.Ftp;
using NLog;
using CydeRex.Common;
using CydeRex.Pos.Ibm.Rco;
using CydeRex.Settings;
using CydeRex.Shared;
using CydeRex.Shared.Biz;
using CydeRex.Shared.Dal.HelperClasses;

namespace CydeRex.Shared
{
    /// <summary>
    /// Holds the FTP connection details for one store; DoWork builds one per online StoreConfig row
    /// and ProcessSite reads them.
    /// </summary>
    public class TlogFtpSite
    {
        private int _storeNumber;
        private string _ipAddress;
        private string _ftpUser;
        private string _ftpPassword;
        private string _remotePath;
        private string _remoteFile;

        public int StoreNumber
        {
            get { return _storeNumber; }
            set { _storeNumber = value; }
        }
        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        public string FtpUser
        {
            get { return _ftpUser; }
            set { _ftpUser = value; }
        }
        public string FtpPassword
        {
            get { return _ftpPassword; }
            set { _ftpPassword = value; }
        }
        public string RemotePath
        {
            get { return _remotePath; }
            set { _remotePath = value; }
        }
        public string RemoteFile
        {
            get { return _remoteFile; }
            set { _remoteFile = value; }
        }
        public TlogFtpSite(int storeNumber, string ipAddress, string ftpUser, string ftpPassword, string remotePath, string remoteFile)
        {
            _storeNumber = storeNumber;
            _ipAddress = ipAddress;
            _ftpUser = ftpUser;
            _ftpPassword = ftpPassword;
            _remotePath = remotePath;
            _remoteFile = remoteFile;
        }

    }
}
namespace CydeRex.Shared
{
    class GetTlogsProgram
    {
        /// <summary>
        /// Staging folder chosen in DoWork before any copy runs; ProcessSite and the RCO path both
        /// check and write files here.
        /// </summary>
        private static string _tlogProcessFolder = String.Empty;
        /// <summary>
        /// Archive root, set only outside the ChainStore case; ChainStore leaves it empty, which is
        /// harmless there because that type only archive-checks for StandaloneDataWarehouse.
        /// </summary>
        private static string _tlogArchiveFolder = string.Empty;
        private static int _filesFoundCount = 0;
        private static readonly Logger _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns -1 when the mutex is held elsewhere or any exception escapes DoWork, otherwise
        /// DoWork's 0.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                using (ConsoleApp app = new ConsoleApp(args))
                {
                    if (!app.AcquireMutex()) return -1;
                    return DoWork();
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex, null);
                return -1;
            }
        }

        static int DoWork()
        {
            // ChainStore uses Cs_TlogPath with no archive folder; every other type uses
            // Dw_TlogPath with an "archive" subfolder under it.
            if (Licensing.StoreType == StoreType.ChainStore)
            {
                _tlogProcessFolder = ChainStore.Cs_TlogPath;
                if (_tlogProcessFolder == String.Empty) { throw new MissingSettingException("Settings.ChainStore.Cs_TlogPath"); }
            }
            else
            {
                _tlogProcessFolder = Settings.Shared.Dw_TlogPath;
                if (_tlogProcessFolder == String.Empty) { throw new MissingSettingException("Settings.Shared.Dw_TlogPath"); }
                _tlogArchiveFolder = Path.Combine(_tlogProcessFolder, "archive");
            }

            // The folder must exist before File.Exists checks and File.Copy targets inside it are
            // used.
            if (!Directory.Exists(_tlogProcessFolder)) Directory.CreateDirectory(_tlogProcessFolder);

            if (Licensing.StoreType == StoreType.ChainServer)
            {
                List<TlogFtpSite> stores = new List<TlogFtpSite>();
                StoreService storeService = new StoreService();
                EntityCollection<CydeRex.Shared.Dal.EntityClasses.StoreConfigEntity> sites = storeService.GetStoreEntities();
                // Routes the FTP library's internal log messages to the console and, through the
                // handler below, into NLog at Debug level.
                EnterpriseDT.Util.Debug.Logger.LogToConsole = true;
                EnterpriseDT.Util.Debug.Logger.LogMessageReceived += EdtLogger_LogMessageReceived;
                foreach (CydeRex.Shared.Dal.EntityClasses.StoreConfigEntity store in sites)
                {
                    // These checks run before the offline test, so a missing field on any store,
                    // even an offline one, throws and ends the run before any site is processed.
                    if (String.IsNullOrEmpty(store.IbmPosIpAddr)) throw new ArgumentException(String.Format("StoreConfig.IbmPosAddress[StoreId={0}]", store.StoreId));
                    if (String.IsNullOrEmpty(store.IbmPosFtpUid)) throw new ArgumentException(String.Format("StoreConfig.IbmPosFtpUid[StoreId={0}]", store.StoreId));
                    if (String.IsNullOrEmpty(store.IbmPosFtpTlogPath)) throw new ArgumentException(String.Format("StoreConfig.IbmPosFtpTlogPath[StoreId={0}]", store.StoreId));
                    if (String.IsNullOrEmpty(store.IbmPosFtpTlogFilespec)) throw new ArgumentException(String.Format("StoreConfig.IbmPosFtpTlogFilespec[StoreId={0}]", store.StoreId));
                    // An ItemStatus of "1" is treated as offline and the store is skipped with a
                    // warning.
                    if (store.ItemStatus == "1")
                    {
                        _log.Warn($"{store.StoreId} OFFLINE");
                        continue;
                    }
                    else
                    {
                        TlogFtpSite site = new TlogFtpSite(store.StoreId, store.IbmPosIpAddr, store.IbmPosFtpUid, store.IbmPosFtpPwd, store.IbmPosFtpTlogPath, store.IbmPosFtpTlogFilespec);
                        stores.Add(site);
                    }
                }

                // Each site's failure is wrapped with its store id and address and handled here,
                // so one unreachable store does not stop the remaining ones.
                foreach (TlogFtpSite site in stores)
                {
                    try
                    {
                        ProcessSite(site);
                    }
                    catch (Exception ex)
                    {
                        Exception siteEx = new Exception(String.Format("Error getting tlogs from StoreId:{0:g0}; Address:{1}]", site.StoreNumber, site.IpAddress), ex);
                        ExceptionHandler.Handle(siteEx, null);
                    }
                }
            }
            else
            {
                //check configuration first:
                if (Licensing.StoreType != StoreType.ChainServer)
                {
                    StoreService storeService = new StoreService();
                    // IsNew on the returned entity signals that no config row exists for this
                    // store number.
                    CydeRex.Shared.Dal.EntityClasses.StoreConfigEntity storeConfig = storeService.GetById(Settings.Shared.StoreNumber);
                    if (storeConfig.IsNew) { throw new InvalidOperationException(String.Format("StoreConfig not found for StoreId={0}", Settings.Shared.StoreNumber)); }

                    if (storeConfig.IbmPosFtpTlogPath == String.Empty) { throw new MissingSettingException("storeConfig.IbmPosFtpTlogPath"); }
                    if (storeConfig.IbmPosFtpTlogFilespec == String.Empty) { throw new MissingSettingException("storeConfig.IbmPosFtpTlogFilespec"); }

                    _log.Info("purge files older than 7 days");
                    // Purge uses the filespec without the store-number prefix that the remote
                    // search adds below.
                    string[] files = Directory.GetFiles(_tlogProcessFolder, storeConfig.IbmPosFtpTlogFilespec);
                    int purgedFileCount = 0;
                    foreach (string file in files)
                    {
                        FileInfo info = new FileInfo(file);
                        // Today is midnight, so Days > 7 means the last access was at least eight
                        // full days before today's midnight; a file last accessed eight days ago
                        // at 10:00 spans 7 days 14 hours and is kept. Downloads stamp access time
                        // with the remote write time, so age counts from the POS write unless the
                        // file was read since.
                        TimeSpan span = DateTime.Today.Subtract(info.LastAccessTime);
                        if (span.Days > 7)
                        {
                            _log.Info($"delete {file}, {span.Days} days old");
                            File.Delete(file);
                            purgedFileCount++;
                        }
                    }
                    _log.Info($"{purgedFileCount} files purged");

                    //check POS FTP server directory listing:
                    RcoFileManager mgr = new RcoFileManager();
                    string remotePath = storeConfig.IbmPosFtpTlogPath;
                    // Makes the search directory end in "/", so "tlogs" becomes "tlogs/".
                    if (StringUtils.Right(remotePath, 1) != "/") { remotePath = remotePath + "/"; }
                    // Prefixes the four-digit store number to the filespec; store 12 with "*.TLG"
                    // searches for "0012*.TLG".
                    string remoteFilespec = String.Format("{0:0000}{1}", Settings.Shared.StoreNumber, storeConfig.IbmPosFtpTlogFilespec);
                    _log.Info($"searching POS: {remotePath} for {remoteFilespec}");
                    List<RcoFileInfo> tlogs = mgr.Dir(remotePath, remoteFilespec);
                    _log.Trace($"Tlog Dir Count: {tlogs.Count}");
                    // A name already in staging is skipped, so a file waiting to be processed is
                    // never overwritten.
                    foreach (RcoFileInfo tlogInfo in tlogs)
                    {
                        //determine if tlog file already in staging do not copy if present
                        if (File.Exists(Path.Combine(_tlogProcessFolder, tlogInfo.Name)))
                        {
                            _log.Trace($"file pending processing [{Path.Combine(_tlogProcessFolder, tlogInfo.Name)}]");
                            continue;
                        }

                        //determine if tlog file already archived do not copy if present
                        if (Licensing.StoreType == StoreType.StandaloneDataWarehouse)
                        {
                            // Archive layout is archive\<four-digit year>\<four-digit
                            // store>\<name>.<year>.zip, keyed on the remote file's write year;
                            // only StandaloneDataWarehouse checks it.
                            string yearFolder = Path.Combine(_tlogArchiveFolder, tlogInfo.LastWriteTime.Year.ToString("0000"));
                            yearFolder = Path.Combine(yearFolder, $"{Settings.Shared.StoreNumber:0000}");
                            string fileArchived = Path.Combine(yearFolder, tlogInfo.Name + "." + tlogInfo.LastWriteTime.Year.ToString("0000") + ".zip");
                            if (File.Exists(fileArchived))
                            {
                                _log.Trace($"file already archived [{fileArchived}]");
                                continue;
                            }
                        }
                        _log.Trace($"TLG Info [Dir: {tlogInfo.Directory} | Name: {tlogInfo.Name} | Length: {tlogInfo.Length} | LastWriteTime: {tlogInfo.LastWriteTime:MM/dd/yyyy h:mm:ss tt}]");
                        string tlogFilespec = $"{tlogInfo.Directory}{tlogInfo.Name}";
                        // GetTempFileName creates an empty file; deleting it keeps a unique name
                        // for the copy to create.
                        string tempFile = Path.GetTempFileName();
                        if (File.Exists(tempFile)) File.Delete(tempFile);

                        try
                        {
                            _log.Info($"RCO copy {tlogFilespec} to {tempFile}");
                            // The POS file lands in the temp path first, so a failed transfer
                            // never leaves a partial file in staging.
                            mgr.CopyPosFileToIsp(tlogFilespec, tempFile);

                            string target = Path.Combine(_tlogProcessFolder, tlogInfo.Name);
                            _log.Info($"file copy {tempFile} to {target}");
                            // Overwrite is false, so a file that appeared in staging since the
                            // existence check makes this throw; the finally block still removes
                            // the temp file.
                            File.Copy(tempFile, target, false);

                            //set file times equal to remote file
                            FileInfo dest = new FileInfo(target);
                            // Stamping all three times with the remote write time keeps the purge
                            // age and the archive year tied to the POS file rather than the
                            // download moment.
                            dest.CreationTime = tlogInfo.LastWriteTime;
                            dest.LastAccessTime = tlogInfo.LastWriteTime;
                            dest.LastWriteTime = tlogInfo.LastWriteTime;
                        }
                        finally
                        {
                            _log.Trace($"clean up TEMP file [{tempFile}]");
                            File.Delete(tempFile);
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Forwards each FTP library log message to NLog at Debug level.
        /// </summary>
        private static void EdtLogger_LogMessageReceived(object sender, EnterpriseDT.Util.Debug.LogMessageEventArgs e)
        {
            _log.Debug(e.Text);
        }

        /// <summary>
        /// Connects to the store's FTP server, lists its remote path and downloads each .tlg file
        /// not already staged or archived. The using block closes the connection even when a step
        /// throws, and exceptions reach DoWork's per-site handler, which abandons this site's
        /// remaining files.
        /// </summary>
        private static void ProcessSite(TlogFtpSite site)
        {

            _log.Info($"Checking StoreId:{site.StoreNumber}");
            using (FTPConnection ftp = new FTPConnection())
            {
                ftp.ServerAddress = site.IpAddress;
                ftp.UserName = site.FtpUser;
                ftp.Password = site.FtpPassword;

                _log.Info($"Login to {ftp.ServerAddress}...");
                ftp.Connect();
                ftp.ChangeWorkingDirectory(site.RemotePath);
                // Binary mode keeps file bytes unchanged during transfer.
                ftp.TransferType = FTPTransferType.BINARY;
                FTPFile[] files = ftp.GetFileInfos(site.RemotePath);

                foreach (FTPFile file in files)
                {
                    // The extension test is case-insensitive, so ".TLG" and ".tlg" both pass.
                    if (!file.Name.ToLower().EndsWith(".tlg"))
                    {
                        continue;
                    }

                    // Takes the three characters after the four-character prefix; a name shorter
                    // than seven characters or with non-digits there throws and ends this site's
                    // pass.
                    int fileDayOfYear = int.Parse(file.Name.Substring(4, 3)); //IIIIYYYNNNmm.TLG

                    string fileName = file.Name;

                    //determine if tlog file already in staging do not copy if present
                    string target = Path.Combine(_tlogProcessFolder, fileName);
                    if (File.Exists(target))
                    {
                        _log.Trace($"file pending processing [{Path.Combine(_tlogProcessFolder, target)}]");
                        continue;
                    }

                    //determine if tlog file already archived do not copy if present
                    string yearFolder = Path.Combine(_tlogArchiveFolder, file.LastModified.Year.ToString());
                    yearFolder = Path.Combine(yearFolder, $"{site.StoreNumber:0000}");
                    string fileArchived = Path.Combine(yearFolder, fileName + "." + file.LastModified.Year.ToString() + ".zip");
                    if (File.Exists(fileArchived))
                    {
                        _log.Trace($"file already archived [{fileArchived}]");
                        continue;
                    }

                    // The temp file is created outside the try, but the finally deletes it whether
                    // the download or copy succeeds or throws.
                    string tempFile = Path.GetTempFileName();
                    try
                    {
                        if (File.Exists(tempFile)) File.Delete(tempFile);

                        _log.Debug($"downloading {file.Name}");
                        ftp.DownloadFile(tempFile, file.Name);
                        // The counter increases only after a download completes without throwing.
                        _filesFoundCount++;

                        // Overwrite is false, so a file staged between the check and this copy
                        // causes an exception that stops the rest of this site.
                        File.Copy(tempFile, target, false);

                        //set file times equal to remote file
                        FileInfo dest = new FileInfo(target);
                        dest.CreationTime = file.LastModified;
                        dest.LastAccessTime = file.LastModified;
                        dest.LastWriteTime = file.LastModified;

                        // Reports the staged file's size with thousands separators, for example
                        // 12,345 bytes.
                        _log.Info($"{dest.Length:n0} bytes transferred, copied to {target}");
                    }
                    finally
                    {
                        File.Delete(tempFile);
                    }
                }
            }
        }

    }

}
