/*
 * Creates a single shared instance on first use. That instance works out the application's folders
 * under the user's roaming and local application data and under the Windows directory, creates any
 * that are missing, and records whether this looks like a first run. OSModel scans the Windows and
 * user theme folders it names, and Downloader writes under its themes and categories folders. It
 * also provides helpers: loading a bitmap fully into memory, building a browser-like HTTP request,
 * computing a file's MD5 hex string, and a nested encrypt/decrypt pair. The signed-in user's
 * cookies, name and password are kept as plain settable state.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Net;
using System.Windows.Media.Imaging;
using System.Windows.Media;
         

using System.Windows;
using System.Security.Cryptography;
using System.Windows.Threading;
using Core.Models;


namespace Core
{
    /// <summary>
    /// Общие пути, настройки и вспомогательные функции приложения
    /// </summary>
    public sealed class Common
    {
        #region Private fields

        /// <summary>
        /// Место хранения и обработки тем пользования
        /// </summary>
        private string _appDataPath = String.Empty;
        /// <summary>
        /// Место хранения пользовательских тем ОС Windows
        /// </summary>
        private string _userThemesPath = String.Empty;
        /// <summary>
        /// Место хранения системных тем стандартных ОС Windows (не изымаемые)
        /// </summary>
        private string _microsoftThemesPath = String.Empty;
        /// <summary>
        /// Место хранения простых тем
        /// </summary>
        private string _simpleThemes = String.Empty;
        /// <summary>
        /// Место хранения тем приложения. Здесь хранятся все темы, включая простые
        /// </summary>
        private string _themesPath = String.Empty;
        /// <summary>
        /// Место хранения категорий
        /// </summary>
        private string _categoriesPath = String.Empty;

        /// <summary>
        /// Set to true by the constructor when any of the themes, simple-themes or categories
        /// folders had to be created. An install where all three already exist reads false.
        /// </summary>
        private bool    _firstStart = false;
        
        private CookieContainer _userCookies;
        private string _UserName;
        private string _Password;
        #endregion

        /// <summary>
        /// Paths are built by concatenation with backslashes; for example, simple themes go to
        /// ApplicationData\ThemeManager\Themes\Simple Themes. That folder sits inside the themes
        /// folder, so ThemesPath holds both kinds.
        /// </summary>
        private Common() 
        {
            _firstStart = false;

            _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\ThemeManager";
            _themesPath = _appDataPath + "\\Themes";
            _simpleThemes = _themesPath + "\\Simple Themes";
            _categoriesPath = _appDataPath + "\\Categories";
            _userThemesPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Microsoft\\Windows\\Themes";
            _microsoftThemesPath = Environment.ExpandEnvironmentVariables("%WinDir%") + "\\Resources\\Themes";
            // создадим директории относительно определенного места хранения, если их нет
            try
            {
                // The checks run in order inside one try, so a failure at any step skips the
                // folders after it. The Windows user-themes folder is created here too but does
                // not affect FirstStart.
                if (!Directory.Exists(_userThemesPath))
                {
                    Directory.CreateDirectory(_userThemesPath);
                }
                if (!Directory.Exists(_themesPath))
                {
                    _firstStart = true;
                    Directory.CreateDirectory(_themesPath);
                }
                if (!Directory.Exists(_simpleThemes))
                {
                    _firstStart = true;
                    Directory.CreateDirectory(_simpleThemes);
                }
                if (!Directory.Exists(_categoriesPath))
                {
                    _firstStart = true;
                    Directory.CreateDirectory(_categoriesPath);
                }
            }
            catch 
            {
                // Any failure empties UserThemesPath. OSModel's folder scan returns an empty list
                // for an empty path, so user themes are then left out rather than scanned.
                _userThemesPath = String.Empty;
            }
        }

        #region Static and Fields
        private static Common _common = null;

        /// <summary>
        /// Единственный экземпляр
        /// </summary>
        public static Common Instance
        {
            get
            {
                // Created lazily on the first access; later calls return the stored object, so the
                // constructor's folder work is not repeated.
                if (_common == null) _common = new Common();
                return _common;
            }
        }

        /// <summary>
        /// Место хранения и обработки тем пользования
        /// </summary>
        public string AppDataPath
        {
            get
            {
                return _appDataPath;
            }
        }

        /// <summary>
        /// Место хранения пользовательских тем ОС Windows
        /// </summary>
        public string UserThemesPath
        {
            get
            {
                return _userThemesPath;
            }
        }

        /// <summary>
        /// Место хранения системных тем стандартных ОС Windows (не изымаемые)
        /// </summary>
        public string MicrosoftThemesPath
        {
            get
            {
                return _microsoftThemesPath;
            }
        }

        /// <summary>
        /// Место хранения простых тем
        /// </summary>
        public string SimpleThemes
        {
            get
            {
                return _simpleThemes;
            }
        }

        /// <summary>
        /// Ссылка на авторизацию
        /// </summary>
        public string LoginUri
        {
            get
            {
                return "http://themes-portal.example/coolthemes/wp-login.php";
            }
        }
        /// <summary>
        /// Ссылка на регистрацию
        /// </summary>
        public string SignUpUri
        {
            get
            {
                return "http://themes-portal.example/coolthemes/register/";
            }
        }
        /// <summary>
        /// Ссылка на Home (для загрузки с торрентов)
        /// </summary>
        public string HomeUri
        {
            get
            {
                return "http://themes-portal.example/coolthemes/";
            }
        }
        /// <summary>
        /// Cookie пользователя
        /// </summary>
        public CookieContainer UserCookies
        {
            get { return _userCookies; }
            set { _userCookies = value; }
        }
        /// <summary>
        /// Имя текущего пользователя
        /// </summary>
        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }
        /// <summary>
        /// Пароль текущего пользователя
        /// </summary>
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        public string ThemesPath
        {
            get
            {
                return _themesPath;
            }
        }
        public string CategoriesPath
        {
            get
            {
                return _categoriesPath;
            }
        }
        public string UserFile
        {
            get
            {
                // Neither created nor checked here; callers only get ThemesPath\tmp as a path
                // string.
                return _themesPath + "\\tmp";
            }
        }

        public bool FirstStart
        {
            get { return _firstStart; }
            // Only the constructor decides the value; the private setter is not used in the code
            // shown.
            private set { this._firstStart = value; }
        }
        #endregion

        #region Public functions

        /// <summary>
        /// Получить картинку из памяти
        /// </summary>
        /// <param name="imagePath">путь к картинке</param>
        public ImageSource GetImageFromMemory(string imagePath)
        {
            // Both argument checks sit outside the try, so they throw to the caller, while any
            // failure while reading or decoding returns null instead.
            if (string.IsNullOrEmpty(imagePath))
                throw new ArgumentNullException("imagePath", "image path is null");

            if (!File.Exists(imagePath))            
                throw new FileNotFoundException("image not found",Path.GetFileName (imagePath));

            BitmapImage image = null;
            try
            {
                // The whole file is copied into a MemoryStream, and the FileStream is disposed
                // before decoding, so the returned bitmap does not keep the image file open.
                FileStream fs = File.OpenRead(imagePath);
                MemoryStream ms = new MemoryStream();
                // SetLength makes the internal buffer exactly fs.Length bytes long, so GetBuffer
                // exposes that region for the single Read to fill.
                ms.SetLength(fs.Length);

                fs.Read(ms.GetBuffer(), 0, (int)fs.Length);

                fs.Dispose();
                ms.Position = 0;
                image = new BitmapImage();
                image.BeginInit();
                // OnLoad makes EndInit decode the whole stream at once, so the bitmap does not
                // depend on the MemoryStream afterwards.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();

                return image;
            }
            catch (Exception)
            {
                // Read or decode errors for an existing file end here, so the Theme and Category
                // constructors receive a null Image rather than an exception.
                return null;
            }
        }

        /// <summary>
        /// Получить HTTPRequest для посылания запросов ресурсам
        /// </summary>
        /// <param name="url">ресурс</param>
        /// <param name="method">метод запроса</param>
        public HttpWebRequest GetDefaultHTTPRequest(string url, string method = "GET")
        {
            // Returns an unsent request that callers can still change. The method defaults to GET;
            // for example, GetDefaultHTTPRequest(url, "POST") prepares a form post.
            HttpWebRequest retval = (HttpWebRequest)HttpWebRequest.Create(url);
            retval.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; uk; rv:1.9.2.16) Gecko/20110319 Firefox/3.6.16";
            retval.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            retval.Headers.Add("Accept-Language", "en-us,en;q=0.5");
            // These headers only announce what the client accepts; the request settings made here
            // do not change how the response body is read.
            retval.Headers.Add("Accept-Encoding", "gzip, deflate");
            retval.Headers.Add("Accept-Charset", "windows-1251,utf-8;q=0.7,*;q=0.7");
            retval.KeepAlive = true;
            retval.Method = method;
            return retval;
        }

        /// <summary>
        /// Получить хэш файла
        /// </summary>
        /// <param name="fileName">файл</param>
        public string GetMD5HashFromFile(string fileName)
        {
            // The file is read to its end for the digest and then closed. A missing or locked file
            // throws FileNotFoundException or IOException to the caller.
            FileStream file = new FileStream(fileName, FileMode.Open, FileAccess.Read);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal = md5.ComputeHash(file);
            file.Close();
            file.Dispose();

            StringBuilder sb = new StringBuilder();
            // Each byte becomes two lowercase hex digits, e.g. 0x0A gives "0a", so the 16-byte MD5
            // digest always yields a 32-character string.
            for (int i = 0; i < retVal.Length; i++)
            {
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString();
        }
        #endregion

        /// <summary>
        /// A symmetric Triple DES pair: Encrypt turns ASCII text into Base64 ciphertext and Decrypt
        /// reverses it. Both derive the same key and IV, so only strings produced by Encrypt
        /// decrypt correctly.
        /// </summary>
        public static class EncryptionHelper
        {
            private static readonly byte[] IV =  {0xf0, 0x03, 0x2D, 0x1d, 0x00, 0x4c, 0xad, 0x3B };
            private const string cryptoKey = "CRYPTO_KEY_PLACEHOLDER";

            public static string Encrypt(string s)
            {
                // Null or empty input returns an empty string without encrypting, so encrypting
                // nothing and encrypting an empty value give the same result.
                if (s == null || s.Length == 0)
                    return string.Empty;
                string result = string.Empty;
                try
                { 
                    // ASCII encoding replaces every character outside the ASCII range with '?', so
                    // such characters do not survive a round trip.
                    var buffer = Encoding.ASCII.GetBytes(s);
                    var key = new TripleDESCryptoServiceProvider();
                    var md5 = new MD5CryptoServiceProvider();
                    // The key is the MD5 digest of the constant's ASCII bytes, which is 16 bytes,
                    // a length Triple DES accepts as a key. Decrypt derives it the same way.
                    key.Key = md5.ComputeHash(Encoding.ASCII.GetBytes(cryptoKey));
                    key.IV = IV;
                    // TransformFinalBlock pads the input to the 8-byte block size, and Base64
                    // turns the resulting bytes into printable text.
                    result = Convert.ToBase64String(key.CreateEncryptor().TransformFinalBlock(buffer, 0, buffer.Length));
                }
                catch 
                {
                    // The exception is rethrown unchanged, so errors reach the caller with their
                    // original stack.
                    throw;
                }
                return result;
            }

            public static string Decrypt(string s)
            {
                if (s == null || s.Length == 0)
                    return string.Empty;
                string result = string.Empty;
                try
                {
                    // Input that is not valid Base64 throws FormatException here. A wrong key or
                    // corrupted ciphertext usually fails later, when the padding is removed, with
                    // CryptographicException.
                    var buffer = Convert.FromBase64String(s);
                    var key = new TripleDESCryptoServiceProvider();
                    var md5 = new MD5CryptoServiceProvider();
                    key.Key = md5.ComputeHash(Encoding.ASCII.GetBytes(cryptoKey));
                    key.IV = IV;
                    // Decrypted bytes are read back as ASCII, matching the encoding Encrypt used.
                    result = Encoding.ASCII.GetString(key.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length));
                }
                catch 
                {
                    throw;
                }
                return result;
            }
        }
    }
}
