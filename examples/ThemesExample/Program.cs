/*
 * Uploads the .theme file named on the command line to the portal and registers it as a new theme,
 * then downloads each theme the portal lists and parses it as an installed theme, printing what it
 * finds. Common supplies the folders and the portal address, Downloader moves the files, XmlRpc
 * calls the portal's remote methods and OSModel reads the .theme files.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Core.BusinessObjects.XmlRpc;
using Core.Models;

namespace ThemesExample
{
    /// <summary>
    /// Пример: выкладывает файл .theme на портал тем и скачивает темы портала обратно
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Needs exactly one argument naming an existing file; otherwise the program exits with
            // code 1 before any request is made.
            if (args.Length != 1 || !File.Exists(args[0]))
            {
                Console.WriteLine("usage: ThemesExample.exe FILE.theme");
                return 1;
            }

            Console.WriteLine("ThemesPath: " + Common.Instance.ThemesPath);
            Console.WriteLine("FirstStart: " + Common.Instance.FirstStart);

            string name = Path.GetFileNameWithoutExtension(args[0]);
            // The ID is the portal's last theme ID plus one (41 gives 42), and the file name
            // without its extension (sunset for sunset.theme) serves as both names.
            XmlRpc.Instance.AddNewTheme(new Theme
            {
                ID = XmlRpc.Instance.GetLastThemID() + 1,
                Name = name,
                RealThemeName = name,
                UrlFile = Downloader.Instance.UploadFile(args[0], Common.Instance.HomeUri + "upload.php", "themes"),
                Hash = Common.Instance.GetMD5HashFromFile(args[0]),
                Date = DateTime.Now
            });

            int[] ids = XmlRpc.Instance.GetThemesHashes().Select(h => h.ID).ToArray();
            foreach (Theme theme in XmlRpc.Instance.GetThemes(ids))
            {
                string file = Downloader.Instance.DownloadFile(theme.UrlFile);
                // Gives null for a file without DisplayName, as OSModelTests shows, which is
                // printed as ?.
                Theme installed = OSModel.Instance.GetInstalledTheme(file, Common.Instance.ThemesPath);
                Console.WriteLine("Downloaded " + file + ", DisplayName: " + (installed != null ? installed.Name : "?"));
            }

            Console.WriteLine("Latest version: " + XmlRpc.Instance.GetLatestVersion());
            return 0;
        }
    }
}
