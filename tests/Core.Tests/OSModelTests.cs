/*
 * Writes four small .theme files into a new random temp folder and checks
 * OSModel.GetInstalledTheme on each. It must give the display name, the file name without its
 * extension, and the file path itself. Wallpaper paths must have %SystemRoot% expanded and a user
 * themes prefix mapped into Common.UserThemesPath. A file without DisplayName, or one that does
 * not exist, must give null.
 */
using System;
using System.IO;
using Core.BusinessObjects.XmlRpc;
using Core.Models;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Чтение установленных файлов .theme
    /// </summary>
    public class OSModelTests
    {
        [Fact]
        public void GetInstalledThemeReadsNameWallpaperAndFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string sunset = Write(dir, "sunset.theme", "[Theme]", "DisplayName=Sunset", "[Control Panel\\Desktop]", "Wallpaper=D:\\Pictures\\sunset.jpg");
            string autumn = Write(dir, "autumn.theme", "[Theme]", "DisplayName=Autumn", "[Control Panel\\Desktop]",
                "Wallpaper=%USERPROFILE%\\Local Settings\\Application Data\\Microsoft\\Windows\\Themes\\autumn.jpg");
            // Here DisplayName is a resource reference (@dll,-id), and the expected name Windows 7
            // matches the text before the dash in the comment line above it.
            string aero = Write(dir, "aero.theme", "[Theme]", "; Windows 7 - IDS_THEME_DISPLAYNAME_AERO",
                "DisplayName=@%SystemRoot%\\System32\\themeui.dll,-2013", "[Control Panel\\Desktop]", "Wallpaper=%SystemRoot%\\web\\wallpaper\\img0.jpg");
            string broken = Write(dir, "broken.theme", "[Theme]", "Wallpaper=D:\\Pictures\\sunset.jpg");

            Theme theme = OSModel.Instance.GetInstalledTheme(sunset, dir);
            Assert.Equal("Sunset", theme.Name);
            Assert.Equal("sunset", theme.RealThemeName);
            Assert.Equal("D:\\Pictures\\sunset.jpg", theme.UrlImage);
            Assert.Equal(sunset, theme.UrlFile);

            // The %USERPROFILE%\Local Settings\Application Data\Microsoft\Windows\Themes prefix
            // must be replaced by Common.UserThemesPath, keeping only the file name autumn.jpg.
            Assert.Equal(Common.Instance.UserThemesPath + "\\autumn.jpg", OSModel.Instance.GetInstalledTheme(autumn, dir).UrlImage);

            // Sets SystemRoot for this process only, so %SystemRoot% in aero.theme expands to
            // C:\Windows on whatever machine runs the test.
            Environment.SetEnvironmentVariable("SystemRoot", "C:\\Windows");
            theme = OSModel.Instance.GetInstalledTheme(aero, dir);
            Assert.Equal("Windows 7", theme.Name);
            Assert.Equal("C:\\Windows\\web\\wallpaper\\img0.jpg", theme.UrlImage);

            // broken.theme has a Wallpaper line but no DisplayName, which is enough to give null.
            Assert.Null(OSModel.Instance.GetInstalledTheme(broken, dir));
            Assert.Null(OSModel.Instance.GetInstalledTheme(Path.Combine(dir, "missing.theme"), dir));
        }

        private static string Write(string dir, string name, params string[] lines)
        {
            string path = Path.Combine(dir, name);
            // Lines are joined with CRLF, and the file also ends with one.
            File.WriteAllText(path, string.Join("\r\n", lines) + "\r\n");
            return path;
        }
    }
}
