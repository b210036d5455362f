// stubs/WinSCP: a replacement for the WinSCP .NET assembly's session (see WinSCP.csproj): opens an
// FTP session through FluentFTP or an SFTP session through SSH.NET and puts files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluentFTP;
using Renci.SshNet;

namespace WinSCP
{
    /// <summary>
    /// Only Sftp and Ftp exist in this stub; WinSCP's Protocol enum also has Scp, Webdav and S3.
    /// </summary>
    public enum Protocol { Sftp, Ftp }

    public class SessionOptions
    {
        public Protocol Protocol { get; set; }
        public string HostName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>The server's host key as WinSCP writes it, e.g. "ssh-ed25519 255 SHA256:base64".</summary>
        public string SshHostKeyFingerprint { get; set; }
        public bool GiveUpSecurityAndAcceptAnySshHostKey { get; set; }
    }

    /// <summary>
    /// Empty in this stub, and PutFiles ignores the argument, unlike WinSCP, where TransferOptions
    /// carries settings such as TransferMode.
    /// </summary>
    public class TransferOptions
    {
    }

    public class SessionRemoteException : Exception
    {
        public SessionRemoteException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class TransferOperationResult
    {
        public TransferOperationResult(List<SessionRemoteException> failures)
        {
            Failures = failures;
        }

        public bool IsSuccess { get { return Failures.Count == 0; } }
        public List<SessionRemoteException> Failures { get; private set; }
    }

    public class Session : IDisposable
    {
        FtpClient _ftp;
        SftpClient _sftp;

        public void Open(SessionOptions options)
        {
            if (options.Protocol == Protocol.Ftp)
            {
                _ftp = new FtpClient(options.HostName, options.UserName, options.Password);
                _ftp.Connect();
                return;
            }
            if (string.IsNullOrEmpty(options.SshHostKeyFingerprint) && !options.GiveUpSecurityAndAcceptAnySshHostKey)
                throw new ArgumentException("SessionOptions.SshHostKeyFingerprint or SessionOptions.GiveUpSecurityAndAcceptAnySshHostKey must be set");
            _sftp = new SftpClient(options.HostName, options.UserName, options.Password);
            _sftp.HostKeyReceived += (sender, e) =>
            {
                if (options.GiveUpSecurityAndAcceptAnySshHostKey) return;
                string expected = options.SshHostKeyFingerprint.Split(' ').Last();
                expected = expected.StartsWith("SHA256:") ? expected.Substring(7).TrimEnd('=') : expected.Replace(":", "").ToLowerInvariant();
                e.CanTrust = expected == e.FingerPrintSHA256.TrimEnd('=') || expected == BitConverter.ToString(e.FingerPrint).Replace("-", "").ToLowerInvariant();
            };
            _sftp.Connect();
        }

        /// <summary>
        /// Puts a local file to remotePath (a file name; relative to the login folder); remove
        /// deletes the local file after a good transfer.
        /// </summary>
        public TransferOperationResult PutFiles(string localPath, string remotePath, bool remove = false, TransferOptions options = null)
        {
            var failures = new List<SessionRemoteException>();
            try
            {
                // Both branches treat localPath as one literal file, so a wildcard, which WinSCP's
                // PutFiles expands, is not expanded here and comes back as a failure.
                if (_ftp != null)
                {
                    if (_ftp.UploadFile(localPath, remotePath, FtpRemoteExists.Overwrite) != FtpStatus.Success)
                        throw new IOException("upload of " + localPath + " failed");
                }
                else
                {
                    using (var source = File.OpenRead(localPath))
                        _sftp.UploadFile(source, remotePath, true);
                }
                if (remove) File.Delete(localPath);
            }
            catch (Exception ex)
            {
                failures.Add(new SessionRemoteException(string.Format("Error transferring file '{0}': {1}", localPath, ex.Message), ex));
            }
            return new TransferOperationResult(failures);
        }

        public void Dispose()
        {
            if (_ftp != null) _ftp.Dispose();
            if (_sftp != null) _sftp.Dispose();
        }
    }
}
