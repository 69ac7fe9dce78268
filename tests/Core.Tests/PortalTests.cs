/*
 * Runs XmlRpc and Downloader against the portal script that PortalFixture starts once and shares
 * across this class. Each test writes its inputs into its own random temp folder and uploads them
 * through upload.php. It then reads the results back through the XML-RPC calls or by downloading
 * them. New IDs are taken as the portal's current last ID plus one, so the tests do not rely on
 * fixed IDs.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using Core.BusinessObjects.XmlRpc;
using Core.Models;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// XmlRpc и Downloader против заглушки портала тем
    /// </summary>
    public class PortalTests : IClassFixture<PortalFixture>
    {
        /// <summary>
        /// Every upload posts to upload.php under HomeUri; the last UploadFile argument names the
        /// portal folder the file goes into.
        /// </summary>
        private readonly string _uploadUrl = Common.Instance.HomeUri + "upload.php";

        [Fact]
        public void LatestVersionAndInstallerPath()
        {
            // The installer path the portal reports must equal the URL returned by the upload into
            // the installer folder.
            string installer = Downloader.Instance.UploadFile(this.WriteFile("setup.exe", "installer"), this._uploadUrl, "installer");

            Assert.Equal(PortalFixture.Version, XmlRpc.Instance.GetLatestVersion());
            Assert.Equal(installer, XmlRpc.Instance.GetInstallerPath());
        }

        [Fact]
        public void CategoriesAreAddedAndReadBack()
        {
            int id = XmlRpc.Instance.GetLastCategoryID() + 1;
            Category nature = new Category { ID = id, Name = "Nature", Hash = "n1" };

            Assert.True(XmlRpc.Instance.AddNewCategory(nature));
            Assert.True(XmlRpc.Instance.AddNewCategory(new Category { ID = id + 1, Name = "Cars", UrlImage = "cars.png" }));
            // Adding the same category a second time gives false rather than a duplicate.
            Assert.False(XmlRpc.Instance.AddNewCategory(nature));

            Assert.Equal("Nature", XmlRpc.Instance.GetCategory(id).Name);
            // id + 2 was never added, so the batch call skips it and returns the two existing
            // categories in the requested order.
            Assert.Equal(new[] { "Nature", "Cars" }, XmlRpc.Instance.GetCategories(new[] { id, id + 1, id + 2 }).Select(c => c.Name));
            Assert.Contains(XmlRpc.Instance.GetAllCategories(), c => c.ID == id + 1 && c.UrlImage == "cars.png");
            Assert.Equal(id + 1, XmlRpc.Instance.GetLastCategoryID());
            Assert.Contains(XmlRpc.Instance.GetCategoriesHashes(), h => h.ID == id && h.Hash == "n1");
            // Asking for a single unknown ID ends in an exception, the portal's fault as rethrown
            // by the proxy; the batch call above simply left that ID out.
            Assert.ThrowsAny<Exception>(() => XmlRpc.Instance.GetCategory(id + 2));
        }

        [Fact]
        public void ThemesAreAddedAndReadBackWithTheirArchive()
        {
            string file = this.WriteFile("sunset.theme", "[Theme]\r\nDisplayName=Sunset\r\n");
            int id = XmlRpc.Instance.GetLastThemID() + 1;
            // Whole seconds only: the XML-RPC date format carries no fractions, so a date with
            // milliseconds would not compare equal after the round trip.
            DateTime date = new DateTime(2026, 12, 13, 10, 20, 30);
            Theme sunset = new Theme
            {
                ID = id,
                Name = "Sunset",
                UrlFile = Downloader.Instance.UploadFile(file, this._uploadUrl, "themes"),
                Hash = Common.Instance.GetMD5HashFromFile(file),
                Date = date
            };

            Assert.True(XmlRpc.Instance.AddNewTheme(sunset));

            Theme theme = XmlRpc.Instance.GetTheme(id);
            Assert.Equal("Sunset", theme.Name);
            Assert.Equal(date, theme.Date);
            Assert.Equal(sunset.UrlFile, XmlRpc.Instance.GetThemes(new[] { id }).Single().UrlFile);
            Assert.Equal(id, XmlRpc.Instance.GetLastThemID());
            Assert.Contains(XmlRpc.Instance.GetThemesHashes(), h => h.ID == id && h.Hash == sunset.Hash);

            // GetArchivThemes returns zip bytes; for one ID the archive must hold exactly one
            // entry, whose text equals the uploaded file.
            using (ZipArchive zip = new ZipArchive(new MemoryStream(XmlRpc.Instance.GetArchivThemes(new[] { id }))))
            using (StreamReader reader = new StreamReader(zip.Entries.Single().Open()))
            {
                Assert.Equal(File.ReadAllText(file), reader.ReadToEnd());
            }
        }

        [Fact]
        public void UploadFileGivesTheFileUrl()
        {
            string file = this.WriteFile("upload.theme", "[Theme]\r\n");

            Assert.StartsWith(Common.Instance.HomeUri + "themes/", Downloader.Instance.UploadFile(file, this._uploadUrl, "themes"));
            // The same file uploaded into pictures gives null instead of a URL.
            Assert.Null(Downloader.Instance.UploadFile(file, this._uploadUrl, "pictures"));
        }

        [Fact]
        public void DownloadFileSavesIntoItsFolder()
        {
            string themeUrl = Downloader.Instance.UploadFile(this.WriteFile("a.theme", "theme"), this._uploadUrl, "themes");
            string theme = Downloader.Instance.DownloadFile(themeUrl);
            string category = Downloader.Instance.DownloadFile(Downloader.Instance.UploadFile(this.WriteFile("c.png", "category"), this._uploadUrl, "categories"));
            string installer = Downloader.Instance.DownloadFile(Downloader.Instance.UploadFile(this.WriteFile("setup.exe", "installer"), this._uploadUrl, "installer"));

            // Each download lands in the local folder that matches its portal folder: themes go to
            // ThemesPath, categories to CategoriesPath and the installer to AppDataPath.
            Assert.Equal(Path.GetFullPath(Common.Instance.ThemesPath), Path.GetDirectoryName(theme));
            Assert.Equal("theme", File.ReadAllText(theme));
            Assert.Equal(Path.GetFullPath(Common.Instance.CategoriesPath), Path.GetDirectoryName(category));
            Assert.Equal("category", File.ReadAllText(category));
            Assert.Equal(Path.GetFullPath(Common.Instance.AppDataPath), Path.GetDirectoryName(installer));
            Assert.Equal("installer", File.ReadAllText(installer));

            // A URL whose path climbs out of the themes folder with .. must be refused with
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => Downloader.Instance.DownloadFile(Common.Instance.HomeUri + "themes/../../evil.theme"));
            // A file that is not on the portal surfaces as WebException.
            Assert.Throws<WebException>(() => Downloader.Instance.DownloadFile(Common.Instance.HomeUri + "themes/missing.theme"));
            // портал недоступен: ошибка доходит до вызывающего, скачанный ранее файл остается
            Assert.Throws<WebException>(() => Downloader.Instance.DownloadFile(themeUrl.Replace("themes-portal.example", "127.0.0.1:1")));
            Assert.Equal("theme", File.ReadAllText(theme));
        }

        private string WriteFile(string name, string text)
        {
            // A random folder per call keeps files with the same name apart, such as setup.exe,
            // which two tests write.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }
    }
}
