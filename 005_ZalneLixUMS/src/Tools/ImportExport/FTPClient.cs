/*
 * Wraps FtpWebRequest to download a remote file to a local path and to delete a remote file, using
 * the credentials given once at construction.
 */
using System;
using System.IO;
using System.Net;

namespace ZalneLix.UMS.Tools.ImportExport
{
    /// <summary>
    /// Fetches and removes the import file on an FTP server (the import screen and the scheduled import).
    /// </summary>
    public class FTPClient
    {
        private string _host;
        private string _user;
        private string _password;

        public FTPClient(string host, string user, string password)
        {
            _host = host.StartsWith("ftp://", StringComparison.OrdinalIgnoreCase) ? host : "ftp://" + host;
            _user = user;
            _password = password;
        }

        private FtpWebRequest request(string remoteFile, string method)
        {
            FtpWebRequest req = (FtpWebRequest)WebRequest.Create(_host.TrimEnd('/') + "/" + remoteFile.TrimStart('/'));
            req.Method = method;
            req.Credentials = new NetworkCredential(_user, _password);
            // Binary mode transfers the bytes unchanged, which spreadsheet files need.
            req.UseBinary = true;
            return req;
        }

        public void download(string remoteFile, string localFile)
        {
            using (FtpWebResponse response = (FtpWebResponse)request(remoteFile, WebRequestMethods.Ftp.DownloadFile).GetResponse())
            using (Stream stream = response.GetResponseStream())
            using (FileStream file = File.Create(localFile))
            {
                stream.CopyTo(file);
            }
        }

        public void delete(string remoteFile)
        {
            request(remoteFile, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
        }
    }
}
