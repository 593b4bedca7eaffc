using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using DotnetEdsNIFParse;
using FluentFTP;
using Renci.SshNet;
using Renci.SshNet.Common;
using Renci.SshNet.Sftp;

namespace ENST
{
    /// <summary>
    /// Lists and creates folders on the transfer server while the user picks the target folder:
    /// FTP and FTPS (explicit TLS) through FluentFTP, SFTP through SSH.NET. Each call opens its own
    /// connection and closes it before returning.
    /// </summary>
    public class FtpManager
    {
        /// <summary>
        /// Connection settings of one request. For FTPS, isTrust accepts the server certificate as
        /// it is; otherwise a certificate file at certPath, when given, must be the server
        /// certificate or its issuer, and without one the system's trusted roots decide.
        /// allowInvalidFtpsCertificateForThisConnection accepts any certificate, after the user
        /// agreed. For SFTP the server's host key must match approvedSftpHostKeyFingerprint
        /// ("SHA256:" and unpadded base64).
        /// </summary>
        public class FtpParam
        {
            public string serverName;
            public int port;
            public string userName;
            public string password;
            public NIFParseWrap.NETWORK_FTPS_MODE_N ftpMode;
            public bool usePassive;
            public bool isTrust;
            public string certPath;
            public bool allowInvalidFtpsCertificateForThisConnection;
            public string searchPath;
            public string approvedSftpHostKeyFingerprint;
        }

        /// <summary>
        /// For FTP and FTPS, ItemList holds the names of the folders in searchPath. For SFTP it
        /// holds their full paths, and an empty searchPath lists the user's home folder.
        /// </summary>
        public class FtpServerResult
        {
            public bool Success { get; set; }
            public string Message { get; set; } = "";
            public List<string> ItemList { get; set; } = new List<string>();
        }

        public class SftpHostKeyInfo
        {
            /// <summary>"SHA256:" and the unpadded base64 hash, as OpenSSH's ssh-keygen -l shows it.</summary>
            public string Sha256Fingerprint { get; set; }
        }

        /// <summary>The prefix the caller looks for to offer the one-off certificate override.</summary>
        const string CertificateFailurePrefix = "FTPS certificate validation failed: ";

        public static FtpManager Instance { get; } = new FtpManager();

        private FtpManager()
        {
        }

        public FtpServerResult GetFtpFolderList(FtpParam param)
        {
            FtpServerResult result = new FtpServerResult();

            if (param.ftpMode == NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_SFTP)
            {
                try
                {
                    using SftpClient client = ConnectSftp(param);
                    string path = string.IsNullOrEmpty(param.searchPath) ? client.WorkingDirectory : param.searchPath;
                    foreach (ISftpFile item in client.ListDirectory(path))
                    {
                        if (item.IsDirectory && item.Name != "." && item.Name != "..")
                        {
                            result.ItemList.Add(item.FullName);
                        }
                    }
                    result.ItemList.Sort(StringComparer.Ordinal);
                    result.Success = true;
                }
                catch (Exception ex)
                {
                    result.ItemList.Clear();
                    result.Message = ex.Message;
                }
                return result;
            }

            string certError = null;
            try
            {
                using FtpClient client = ConnectFtp(param, reason => certError = reason);
                foreach (FtpListItem item in client.GetListing(param.searchPath))
                {
                    if (item.Type == FtpObjectType.Directory && item.Name != "." && item.Name != "..")
                    {
                        result.ItemList.Add(item.Name);
                    }
                }
                result.ItemList.Sort(StringComparer.Ordinal);
                result.Success = true;
            }
            catch (Exception ex)
            {
                result.ItemList.Clear();
                result.Message = certError != null ? CertificateFailurePrefix + certError : ex.Message;
            }
            return result;
        }

        /// <summary>
        /// A name without a leading "/" is created in param.searchPath (FTP and FTPS); a full path
        /// is used as it is (SFTP). Returns false when the folder was not created, also when it
        /// already exists.
        /// </summary>
        public bool CreateFolderOnServer(string folder, FtpParam param)
        {
            string path = folder;
            if (!folder.StartsWith('/'))
            {
                string parent = string.IsNullOrEmpty(param.searchPath) ? "/" : param.searchPath;
                path = parent.TrimEnd('/') + "/" + folder;
            }

            try
            {
                if (param.ftpMode == NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_SFTP)
                {
                    using SftpClient client = ConnectSftp(param);
                    client.CreateDirectory(path);
                    return true;
                }

                using FtpClient ftpClient = ConnectFtp(param, _ => { });
                return ftpClient.CreateDirectory(path);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the server's host key without logging in, so the password is not sent before the
        /// user approved the key. Throws when the server cannot be reached.
        /// </summary>
        public SftpHostKeyInfo GetSftpHostKeyInfo(FtpParam param)
        {
            string fingerprint = null;
            using SftpClient client = new SftpClient(param.serverName, param.port, param.userName ?? "", param.password ?? "");
            client.HostKeyReceived += (sender, e) =>
            {
                fingerprint = "SHA256:" + e.FingerPrintSHA256;
                e.CanTrust = false;
            };
            try
            {
                client.Connect();
            }
            catch (SshConnectionException) when (fingerprint != null)
            {
                // The connection was stopped on purpose once the key was read.
            }
            if (fingerprint == null)
            {
                throw new SshConnectionException("The server sent no host key.");
            }
            return new SftpHostKeyInfo { Sha256Fingerprint = fingerprint };
        }

        /// <summary>Connects and logs in, refusing a host key other than the approved one.</summary>
        static SftpClient ConnectSftp(FtpParam param)
        {
            string keyError = null;
            SftpClient client = new SftpClient(param.serverName, param.port, param.userName ?? "", param.password ?? "");
            client.HostKeyReceived += (sender, e) =>
            {
                string fingerprint = "SHA256:" + e.FingerPrintSHA256;
                e.CanTrust = string.Equals(fingerprint, param.approvedSftpHostKeyFingerprint, StringComparison.Ordinal);
                if (!e.CanTrust)
                {
                    keyError = "SFTP host key " + fingerprint + " does not match the approved fingerprint.";
                }
            };
            try
            {
                client.Connect();
            }
            catch (SshConnectionException) when (keyError != null)
            {
                client.Dispose();
                throw new SshConnectionException(keyError);
            }
            catch
            {
                client.Dispose();
                throw;
            }
            return client;
        }

        /// <summary>
        /// Connects and logs in. A certificate that fails the check is reported through
        /// onCertificateFailure before the connection attempt throws.
        /// </summary>
        static FtpClient ConnectFtp(FtpParam param, Action<string> onCertificateFailure)
        {
            FtpClient client = new FtpClient(param.serverName);
            client.Port = param.port;
            if (!string.IsNullOrEmpty(param.userName))
            {
                client.Credentials = new NetworkCredential(param.userName, param.password ?? "");
            }
            client.Config.DataConnectionType = param.usePassive ? FtpDataConnectionType.AutoPassive : FtpDataConnectionType.AutoActive;

            if (param.ftpMode != NIFParseWrap.NETWORK_FTPS_MODE_N.NETWORK_FTPS_MODE_FTP)
            {
                client.Config.EncryptionMode = FtpEncryptionMode.Explicit;
                client.ValidateCertificate += (control, e) =>
                {
                    string reason = CheckCertificate(param, e);
                    e.Accept = reason == null;
                    if (reason != null)
                    {
                        onCertificateFailure(reason);
                    }
                };
            }

            try
            {
                client.Connect();
            }
            catch
            {
                client.Dispose();
                throw;
            }
            return client;
        }

        /// <summary>Returns null when the server certificate is accepted, otherwise why not.</summary>
        static string CheckCertificate(FtpParam param, FtpSslValidationEventArgs e)
        {
            if (param.isTrust || param.allowInvalidFtpsCertificateForThisConnection)
            {
                return null;
            }

            if (!param.isTrust && !string.IsNullOrWhiteSpace(param.certPath))
            {
                try
                {
                    using X509Certificate2 trusted = X509CertificateLoader.LoadCertificateFromFile(param.certPath);
                    using X509Certificate2 server = new X509Certificate2(e.Certificate);
                    if (server.RawData.AsSpan().SequenceEqual(trusted.RawData))
                    {
                        return null;
                    }

                    using X509Chain chain = new X509Chain();
                    chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                    chain.ChainPolicy.CustomTrustStore.Add(trusted);
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    if (chain.Build(server) && (e.PolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == 0)
                    {
                        return null;
                    }
                    return "the server certificate does not match " + param.certPath + ".";
                }
                catch (Exception ex)
                {
                    return "the certificate file " + param.certPath + " cannot be read: " + ex.Message;
                }
            }

            if (e.PolicyErrors == SslPolicyErrors.None)
            {
                return null;
            }
            return e.PolicyErrors.ToString() + ".";
        }
    }
}
