using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using CydeRex.Shared.Biz;
using FluentFTP;
using NLog;

namespace CydeRex.Pos.Ibm.Rco
{
    /// <summary>
    /// The files of this store's IBM 4690 controller (remote controller operations). It reaches
    /// the controller by FTP at the address of the store's StoreConfig row
    /// (Settings.Shared.StoreNumber), with that row's FTP login.
    /// </summary>
    public class RcoFileManager
    {
        static readonly Logger _log = LogManager.GetCurrentClassLogger();
        readonly string _host, _user, _password;

        public RcoFileManager()
        {
            var store = new StoreService().GetById(Settings.Shared.StoreNumber);
            if (store.IsNew)
                throw new RcoException(string.Format("StoreConfig not found for StoreId={0}", Settings.Shared.StoreNumber), 1);
            _host = store.IbmPosIpAddr;
            _user = store.IbmPosFtpUid;
            _password = store.IbmPosFtpPwd;
        }

        FtpClient Connect()
        {
            var client = new FtpClient(_host, _user, _password);
            client.Config.TimeConversion = FtpDate.LocalTime;
            try
            {
                client.Connect();
            }
            catch (Exception ex)
            {
                client.Dispose();
                throw new RcoException(string.Format("controller {0} not reached: {1}", _host, ex.Message), 2);
            }
            return client;
        }

        /// <summary>
        /// Copies a controller file to this machine. A file the controller doesn't have is logged
        /// and nothing is copied (false).
        /// </summary>
        public bool CopyPosFileToIsp(string controllerPath, string localPath)
        {
            using (var client = Connect())
            {
                if (!client.FileExists(controllerPath))
                {
                    _log.Warn("{0} not found on controller {1}", controllerPath, _host);
                    return false;
                }
                return client.DownloadFile(localPath, controllerPath) == FtpStatus.Success;
            }
        }

        /// <summary>Copies a file of this machine to the controller, replacing what is there.</summary>
        public void CopyIspFileToPos(string localPath, string controllerPath)
        {
            using (var client = Connect())
            {
                if (client.UploadFile(localPath, controllerPath, FtpRemoteExists.Overwrite, true) != FtpStatus.Success)
                    throw new RcoException(string.Format("{0} not written on controller {1}", controllerPath, _host), 3);
            }
        }

        /// <summary>The files of a controller folder ("/dir/") matching filespec (* and ?).</summary>
        public List<RcoFileInfo> Dir(string directory, string filespec)
        {
            var pattern = new Regex("^" + Regex.Escape(filespec).Replace("\\*", ".*").Replace("\\?", ".") + "$", RegexOptions.IgnoreCase);
            using (var client = Connect())
            {
                return client.GetListing(directory)
                    .Where(f => f.Type == FtpObjectType.File && pattern.IsMatch(f.Name))
                    .Select(f => new RcoFileInfo { Name = f.Name, Directory = directory.EndsWith("/") ? directory : directory + "/", Length = f.Size, LastWriteTime = f.Modified })
                    .ToList();
            }
        }
    }
}
