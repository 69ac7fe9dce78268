/*
 * Downloads a file from a URL into the application's local folders and uploads a local file to a
 * server endpoint, through one lazily created shared instance. DownloadFile works out the target
 * path from the URL's shape and checks that it stays inside the intended folder. It then streams
 * the response to disk and returns the local path. UploadFile sends a file under a unique name and
 * returns the server's text reply, or null.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Net.NetworkInformation;
using System.Web;

namespace Core.Models
{
    /// <summary>
    /// Класс, работающий с загрузкой файлов с internet ресурсов
    /// </summary>
    public class Downloader
    {
        private Downloader()
        { }

        private static Downloader _downloader = null;

        /// <summary>
        /// Единственный экземпляр
        /// </summary>
        public static Downloader Instance
        {
            get
            {
                if (_downloader == null) _downloader = new Downloader();
                return _downloader;
            }
        }

          /// <summary>
        /// Загрузка файла
        /// </summary>
        /// <param name="urlFile">полный путь к файлу, указывате только файлы шаблонов themeManager (НЕ ОБЩИЙ СЛУЧАЙ)</param>
        public string DownloadFile(string urlFile)
        {
            HttpWebResponse response = null;
            Stream stream = null;
            FileStream fs = null;

            string fileName = String.Empty;
            string dirName = String.Empty;

            // The /themes/ test comes first, so a URL containing both markers is stored under
            // ThemesPath. For example, .../themes/nature/sky.theme becomes
            // ThemesPath\nature\sky.theme, keeping the server's subfolders.
            if (urlFile.Contains("/themes/"))
            {
                int index = urlFile.IndexOf("/themes/");
                fileName = urlFile.Substring(index + "/themes".Length).Replace("/", "\\");
                fileName = Common.Instance.ThemesPath + fileName;
                // Segments such as ..\ in the URL could otherwise resolve outside ThemesPath; the
                // check rejects them before any network or disk work.
                if (!IsInsideFolder(fileName, Common.Instance.ThemesPath))
                    throw new ArgumentException("file path is outside the themes folder", "urlFile");
            }
            else if (urlFile.Contains("categories/"))
            {
                // Matched without a leading slash; for example, .../categories/img.png leaves
                // \img.png, which is appended to CategoriesPath.
                int index = urlFile.IndexOf("categories/");
                fileName = urlFile.Substring(index + "categories".Length).Replace("/", "\\");
                fileName = Common.Instance.CategoriesPath + fileName;
                if (!IsInsideFolder(fileName, Common.Instance.CategoriesPath))
                    throw new ArgumentException("file path is outside the categories folder", "urlFile");
            }
            else
            {
                // Any other URL keeps only its last segment, so .../setup.exe is saved as
                // AppDataPath\setup.exe and server folders are flattened.
                fileName = Common.Instance.AppDataPath + "\\" + Path.GetFileName(urlFile);                
            }
            try
            {
                dirName = Path.GetDirectoryName(fileName);
                if (!Directory.Exists(dirName))
                    Directory.CreateDirectory(dirName);

                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(urlFile);
                response = (HttpWebResponse)request.GetResponse();
                stream = response.GetResponseStream();

                // The old copy is deleted only after the response has arrived, so a failed request
                // leaves it in place. A failure during copying leaves a partial file.
                if (File.Exists(fileName))
                    File.Delete(fileName);
                fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.None);

                // Copies in 2048-byte chunks until Read returns 0, which marks the end of the
                // response stream.
                int bufferSize = 2048;
                byte[] buffer = new byte[bufferSize];
                int readCount = 0;

                while ((readCount = stream.Read(buffer, 0, bufferSize)) > 0)
                {
                    fs.Write(buffer, 0, readCount);
                }
                return fileName;
            }
            finally
            {
                // There is no catch, so network and file errors propagate to the caller once this
                // block has closed whatever was opened.
                if (fs != null)
                {
                    fs.Close();
                    fs.Dispose();
                }
                if (response != null)
                {
                    response.Close();
                }
                if (stream != null)
                {
                    stream.Close();
                    stream.Dispose();
                }
            }
        }

        public string UploadFile(string filePath, string baseUrl, string fileType)
        {
            // Guid + name concatenates the GUID's hyphenated text with the file name, so repeated
            // uploads of the same file get distinct server names.
            string fileName = Guid.NewGuid() + Path.GetFileName(filePath);

            try
            {         
                using (WebClient wc = new WebClient ())
                {
                    // Both values are URL-encoded into the query string; WebClient.UploadFile
                    // sends the file itself in the POST body.
                    string url = "filename=" + HttpUtility.UrlEncode(fileName) + "&filetype=" + HttpUtility.UrlEncode(fileType);
                    byte[] responseArray = wc.UploadFile (baseUrl + "?" + url, "POST", filePath);
                    string sResponse = Encoding.ASCII.GetString(responseArray);
                    // The reply is read as ASCII text. The literal reply fail gives null, as any
                    // exception does; any other reply is returned unchanged.
                    if (sResponse == "fail")
                        return null;
                    return sResponse;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region Private functions
        private static bool IsInsideFolder(string path, string baseDir)
        {
            // Appending a separator to the normalized base stops sibling folders from matching by
            // prefix. With base C:\A\Themes, C:\A\Themes2\x fails while C:\A\Themes\x passes. The
            // comparison ignores case, as Windows paths do.
            string basePath = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        private HttpWebRequest GetReqest(string url, string method)
        {
            // Builds a binary-content request that sends the current Windows user's default
            // credentials.
            HttpWebRequest result = (HttpWebRequest)HttpWebRequest.Create(url);
            result.ContentType = "application/octet-stream";
            result.Method = method;
            result.KeepAlive = true;
            result.Credentials = CredentialCache.DefaultCredentials;
            return result;
        }
        #endregion
    }
}
