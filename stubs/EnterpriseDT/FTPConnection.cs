// stubs/EnterpriseDT: a replacement for edtFTPnet's FTPConnection, FTPFile and FTPTransferType,
// handing on to FluentFTP (see EnterpriseDT.csproj).
using System;
using System.Linq;
using FluentFTP;
using FluentFTP.Exceptions;

namespace EnterpriseDT.Net.Ftp
{
    public enum FTPTransferType { ASCII, BINARY }

    /// <summary>A file of a listing.</summary>
    public class FTPFile
    {
        public string Name { get; internal set; }
        public DateTime LastModified { get; internal set; }
    }

    /// <summary>An FTP session: connect, change folder, list and download.</summary>
    public class FTPConnection : IDisposable
    {
        FtpClient _client;

        public string ServerAddress { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public FTPTransferType TransferType { get; set; }

        public void Connect()
        {
            _client = new FtpClient(ServerAddress, UserName, Password);
            _client.Config.TimeConversion = FtpDate.LocalTime;
            _client.LegacyLogger = (level, message) => EnterpriseDT.Util.Debug.Logger.Log(message);
            _client.Connect();
        }

        public void ChangeWorkingDirectory(string directory)
        {
            _client.SetWorkingDirectory(directory);
        }

        public FTPFile[] GetFileInfos(string directory)
        {
            // Directories and links are dropped here, unlike edtFTPnet's GetFileInfos, whose
            // listing also returns directories.
            return _client.GetListing(directory).Where(i => i.Type == FtpObjectType.File)
                .Select(i => new FTPFile { Name = i.Name, LastModified = i.Modified }).ToArray();
        }

        /// <summary>Downloads a file of the working folder.</summary>
        public void DownloadFile(string localPath, string remoteFile)
        {
            _client.Config.DownloadDataType = TransferType == FTPTransferType.BINARY ? FtpDataType.Binary : FtpDataType.ASCII;
            if (_client.DownloadFile(localPath, remoteFile) != FtpStatus.Success)
                throw new FtpException("download of " + remoteFile + " failed");
        }

        public void Dispose()
        {
            if (_client != null) _client.Dispose();
        }
    }
}
