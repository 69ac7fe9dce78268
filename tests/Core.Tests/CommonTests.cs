/*
 * Checks the Common singleton. Creating it must make the theme, simple-theme, category and
 * user-theme folders, with the category folder inside the app-data folder. EncryptionHelper must
 * round-trip a string, file hashes must come out as lowercase MD5 hex, and default HTTP requests
 * must carry browser-like headers.
 */
using System.IO;
using System.Net;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Папки, настройки и вспомогательные функции Common
    /// </summary>
    public class CommonTests
    {
        [Fact]
        public void InstanceMakesTheAppFolders()
        {
            Common common = Common.Instance;

            Assert.True(Directory.Exists(common.ThemesPath));
            Assert.True(Directory.Exists(common.SimpleThemes));
            Assert.True(Directory.Exists(common.CategoriesPath));
            Assert.True(Directory.Exists(common.UserThemesPath));
            // Argument order is expected prefix, then value: CategoriesPath must begin with
            // AppDataPath.
            Assert.StartsWith(common.AppDataPath, common.CategoriesPath);
        }

        [Fact]
        public void EncryptionHelperReadsBackThePassword()
        {
            string cipher = Common.EncryptionHelper.Encrypt("secret password");

            Assert.NotEqual("secret password", cipher);
            Assert.Equal("secret password", Common.EncryptionHelper.Decrypt(cipher));
            // A null plain text encrypts to an empty string instead of throwing, and an empty
            // cipher decrypts to an empty string.
            Assert.Equal(string.Empty, Common.EncryptionHelper.Encrypt(null));
            Assert.Equal(string.Empty, Common.EncryptionHelper.Decrypt(string.Empty));
        }

        [Fact]
        public void GetMD5HashFromFileGivesLowerCaseHex()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "abc");

            // The MD5 of the three ASCII bytes abc, written as 32 lowercase hex digits.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.Instance.GetMD5HashFromFile(file));
        }

        [Fact]
        public void GetDefaultHTTPRequestIsBrowserLike()
        {
            HttpWebRequest get = Common.Instance.GetDefaultHTTPRequest(Common.Instance.HomeUri);
            // With no method argument the request defaults to GET, as the next assertion expects.
            HttpWebRequest post = Common.Instance.GetDefaultHTTPRequest(Common.Instance.LoginUri, "POST");

            Assert.Equal("GET", get.Method);
            Assert.Equal("POST", post.Method);
            Assert.StartsWith("Mozilla/5.0", get.UserAgent);
            Assert.Equal("en-us,en;q=0.5", get.Headers["Accept-Language"]);
            Assert.Equal("gzip, deflate", get.Headers["Accept-Encoding"]);
        }
    }
}
