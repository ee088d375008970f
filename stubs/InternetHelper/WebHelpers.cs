/*
 * Stand-in for the outside library InternetHelper, which can't be had: the HTTP and FTP helpers
 * the paper library calls, talking through .NET's own WebClient and FtpWebRequest. The base
 * strings carry no scheme. The environment variables INTERNETHELPER_HTTP_HOST and
 * INTERNETHELPER_FTP_HOST (host[:port]) replace the server named in the code, so that runs and
 * tests talk to this machine; unset, the code's own server is used.
 */
using System;
using System.IO;
using System.Net;
using System.Text;

namespace InternetHelper
{
    public class HttpWebHelper
    {
        protected string baseUrl;

        public HttpWebHelper(string baseUrl)
        {
            string host = Environment.GetEnvironmentVariable("INTERNETHELPER_HTTP_HOST");
            if (!string.IsNullOrEmpty(host))
            {
                int slash = baseUrl.IndexOf('/');
                baseUrl = host + (slash < 0 ? "/" : baseUrl.Substring(slash));
            }
            this.baseUrl = "http://" + baseUrl;
        }

        /// <summary>
        /// The remote file's text, or null when it can't be had.
        /// </summary>
        public string DownloadString(string name)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    return client.DownloadString(baseUrl + name);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool Download(string name, string localFile)
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.DownloadFile(baseUrl + name, localFile);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    public class FtpWebHelper
    {
        protected string baseUrl;
        protected NetworkCredential credential;

        /// <param name="hostAndUser">"host|user"</param>
        public FtpWebHelper(string baseUrl, string hostAndUser, string password)
        {
            string[] parts = hostAndUser.Split('|');
            string host = Environment.GetEnvironmentVariable("INTERNETHELPER_FTP_HOST");
            if (string.IsNullOrEmpty(host))
                host = parts[0];
            this.baseUrl = "ftp://" + host + "/" + baseUrl;
            credential = new NetworkCredential(parts.Length > 1 ? parts[1] : "anonymous", password);
        }

        protected FtpWebRequest CreateRequest(string name, string method)
        {
            var request = (FtpWebRequest)WebRequest.Create(baseUrl + name);
            request.Method = method;
            request.Credentials = credential;
            request.UseBinary = true;
            request.UsePassive = true;
            return request;
        }

        public bool Delete(string name)
        {
            try
            {
                using (CreateRequest(name, WebRequestMethods.Ftp.DeleteFile).GetResponse())
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Download(string name, string localFile)
        {
            try
            {
                using (var response = CreateRequest(name, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (var stream = response.GetResponseStream())
                using (var file = File.Create(localFile))
                {
                    stream.CopyTo(file);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Upload(string localFile, string remoteName)
        {
            try
            {
                return UploadBytes(File.ReadAllBytes(localFile), remoteName);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool UploadString(string text, string remoteName)
        {
            return UploadBytes(Encoding.UTF8.GetBytes(text), remoteName);
        }

        protected bool UploadBytes(byte[] data, string remoteName)
        {
            try
            {
                var request = CreateRequest(remoteName, WebRequestMethods.Ftp.UploadFile);
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                using (request.GetResponse())
                    return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
