/*
 * Finds Windows .theme files on disk and turns each into a theme object by reading its text. The
 * public methods gather themes from the Windows system themes folder and the user's themes folder
 * given by Common, either as a combined list or, for the system folder alone, as an observable
 * collection. GetInstalledTheme looks up one file by name and returns it as a
 * Core.BusinessObjects.XmlRpc.Theme. Every path shares the same parsing: the name comes from
 * DisplayName= and the wallpaper path from the first Wallpaper entry. A file that fails any step
 * is skipped, or yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.BusinessObjects;
using System.IO;
using System.Collections.ObjectModel;

namespace Core.Models
{
    /// <summary>
    /// Класс, отражающий работу приложения в операционной системе
    /// </summary>
    public sealed class OSModel
    {

        #region Static and Fields
        private OSModel()
        {

        }

        private static OSModel _osModel = null;

        /// <summary>
        /// Единственный экземпляр
        /// </summary>
        public static OSModel Instance
        {
            get
            {
                if (_osModel == null) _osModel = new OSModel();
                return _osModel;
            }
        }

        #endregion

        /// <summary>
        /// Получить установленные темы в ОС
        /// </summary>
        /// <returns>Список собранных установленных тем</returns>
        public List<Theme> GetInstalledThemes()
        {
            // System themes come first, then user themes; a theme present in both folders appears
            // twice.
            List<Theme> simpleList = GetInstalledThemes(Common.Instance.MicrosoftThemesPath);
            List<Theme> themes = GetInstalledThemes (Common.Instance.UserThemesPath);

            List<Theme> list = new List<Theme> ();
            foreach (Theme t in simpleList)
            {
                list.Add(t);
            }

            foreach (Theme t in themes)
            {
                list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// Получить стандартные темы виндовса
        /// </summary>
        public ObservableCollection<Theme> GetWindowsDefaultThemes()
        {
            // Reads only the system folder and copies the result into an ObservableCollection, so
            // a bound list can follow later additions.
            List<Theme> simpleList = GetInstalledThemes(Common.Instance.MicrosoftThemesPath);

            ObservableCollection<Theme> list = new ObservableCollection<Theme>();
            foreach (Theme t in simpleList)
            {
                list.Add(t);
            }
            return list;
        }

        #region Private Functions

        private List<Theme> GetInstalledThemes(string dir)
        {
            // An empty path, as left by Common when folder setup failed, gives an empty list. A
            // path to a folder that does not exist still throws from GetFiles, which sits outside
            // the per-file try.
            if (string.IsNullOrEmpty(dir))
                return new List<Theme>();

            List<Theme> list = new List<Theme> ();
            // Searches subfolders too, so themes kept in their own folders are found.
            string[] files = Directory.GetFiles(dir, "*.theme", SearchOption.AllDirectories);

            foreach (String tmpFile in files)
            {
                try
                {
                    // The whole file is read as text and searched with plain IndexOf, with no
                    // parsing of sections or keys.
                    string tmpFileText = File.ReadAllText(tmpFile);
                    int index = tmpFileText.IndexOf("DisplayName=");
                    if (index < 0)
                        throw new FileFormatException("file don't contain standart fields");

                    string tmpName = tmpFileText.Substring(index + "DisplayName=".Length);
                    // The name runs up to the next \r. A file without \r after it makes
                    // Substring(0, -1) throw, and the file is skipped.
                    index = tmpName.IndexOf("\r");
                    tmpName = tmpName.Substring(0, index);

                    // путь к картинке темы
                    string imageBackground = String.Empty;

                    // выделить настоящее имя
                    if (tmpName.Contains("@%"))
                    {
                        // For a resource-style name containing @%, the name is taken from the
                        // comment line right after [Theme], cut before its last hyphen and
                        // trimmed. For example, ; Aero - Windows theme gives Aero. A line without
                        // a hyphen throws and the file is skipped.
                        index = tmpFileText.IndexOf("[Theme]\r\n;");
                        tmpName = tmpFileText.Substring(index + "[Theme]\r\n;".Length);
                        index = tmpName.IndexOf("\r");
                        tmpName = tmpName.Substring(0, index);
                        index = tmpName.LastIndexOf("-");
                        tmpName = tmpName.Substring(0, index).Trim();
                    }

                    // выделить путь к картинке
                    index = tmpFileText.IndexOf("%USERPROFILE%\\");
                    // если в путь заложена дополнительная папка, а пользователь ОС Windows 7/Vista
                    if (index < 0)
                    {
                        // если ее вообще нет
                        index = tmpFileText.IndexOf("Wallpaper");
                        if (index < 0)
                            throw new FileFormatException("file don't contain standart fields");

                        // The %USERPROFILE%\ search covers the whole file, not only the wallpaper
                        // line. When it is absent, the first occurrence of Wallpaper anywhere in
                        // the text is taken and cut at the next \r.
                        imageBackground = tmpFileText.Substring(index);
                        // отсекаем лишние символы после пути
                        index = imageBackground.IndexOf("\r");
                        imageBackground = imageBackground.Substring(0, index);
                        // проверим, может это стандартная тема XP
                        if (imageBackground.Contains ("SystemRoot"))
                        {
                            // Example: for Wallpaper=%SystemRoot%\web\wallpaper\img.jpg, the first
                            // backslash follows %SystemRoot%, so the result is the expanded
                            // SystemRoot plus \web\wallpaper\img.jpg.
                            index = imageBackground.IndexOf("\\");
                            imageBackground = Environment.ExpandEnvironmentVariables("%SystemRoot%") + imageBackground.Substring(index);
                        }
                        else // если это устанавливаемая
                        {
                            // отсекаем все что до пути
                            index = imageBackground.IndexOf("=");
                            // Otherwise everything after the first = is the path as written, so
                            // Wallpaper=D:\Pics\a.jpg gives D:\Pics\a.jpg; any environment
                            // variables in it stay unexpanded.
                            imageBackground = imageBackground.Substring(index + 1);
                        }
                    }
                    else // если путь определен с дополнительной папкой и у нас пользователь ОС Windows XP
                    {
                        // The same first-Wallpaper-line extraction, used when the file mentions
                        // %USERPROFILE%\ anywhere.
                        index = tmpFileText.IndexOf("Wallpaper");
                        if (index < 0)
                            throw new FileFormatException("file don't contain standart fields");

                        imageBackground = tmpFileText.Substring(index);
                        // отсекаем лишние символы после пути
                        index = imageBackground.IndexOf("\r");
                        imageBackground = imageBackground.Substring(0, index);
                        // отсекаем все что до пути
                        index = imageBackground.IndexOf("Themes\\");
                        // Example: for Wallpaper=%USERPROFILE%\...\Themes\Sky\a.jpg, the part
                        // after the first Themes is kept, giving UserThemesPath\Sky\a.jpg. A line
                        // without Themes\ keeps whatever follows its first =.
                        if (index < 0) // путь без папки Themes оставляем как есть
                            imageBackground = imageBackground.Substring(imageBackground.IndexOf("=") + 1);
                        else
                            imageBackground = Common.Instance.UserThemesPath + imageBackground.Substring(index + "Themes".Length);
                    }
                    // The ID, category IDs and rate are 0, UrlFile is empty, and Date is the time
                    // of the scan. The Theme constructor loads the wallpaper, so a wallpaper path
                    // that does not exist throws FileNotFoundException and the catch below drops
                    // this theme.
                    Theme currentTheme = new Theme(0,
                       /*name*/ tmpName, 
                       /*realThemeName*/Path.GetFileNameWithoutExtension(tmpFile), 
                       String.Empty, 
                       /*imagePath*/imageBackground, 
                       /*filePath*/tmpFile, 
                       0, 0, DateTime.Now, 0, null);

                    list.Add(currentTheme);
                }
                catch
                {
                }
            }

            return list;
        }

        private string FindImage(string dirPath, string imageName)
        {
            // Returns the first match found in dirPath or its subfolders, or null. imageName may
            // contain the wildcards that Directory.GetFiles accepts.
            string[] files = Directory.GetFiles(dirPath, imageName, SearchOption.AllDirectories);
            if (files.Count() > 0)
            {
                return files[0];
            }
            return null;
        }
        #endregion


        /// <summary>
        /// Looks in dir and its subfolders for a .theme file whose name equals the file name of
        /// themePath. The comparison is case-sensitive, so C:\x\Sky.theme matches ...\Sky.theme but
        /// not ...\sky.theme.
        /// </summary>
        public Core.BusinessObjects.XmlRpc.Theme GetInstalledTheme(string themePath, string dir)
        {
            string back = Path.GetFileName(themePath);
            string[] files = Directory.GetFiles(dir, "*.theme", SearchOption.AllDirectories);

            foreach (String tmpFile in files)
            {
                string f = Path.GetFileName(tmpFile);
                if (back.Equals(f))
                {
                    // Only the first matching file is tried: if its parsing fails, the method
                    // returns null without checking later matches.
                    try
                    {
                        string tmpFileText = File.ReadAllText(tmpFile);
                        int index = tmpFileText.IndexOf("DisplayName=");
                        if (index < 0)
                            throw new FileFormatException("file don't contain standart fields");

                        string tmpName = tmpFileText.Substring(index + "DisplayName=".Length);
                        index = tmpName.IndexOf("\r");
                        tmpName = tmpName.Substring(0, index);

                        // путь к картинке темы
                        string imageBackground = String.Empty;

                        // выделить настоящее имя
                        if (tmpName.Contains("@%"))
                        {
                            index = tmpFileText.IndexOf("[Theme]\r\n;");
                            tmpName = tmpFileText.Substring(index + "[Theme]\r\n;".Length);
                            index = tmpName.IndexOf("\r");
                            tmpName = tmpName.Substring(0, index);
                            index = tmpName.LastIndexOf("-");
                            tmpName = tmpName.Substring(0, index).Trim();
                        }

                        // выделить путь к картинке
                        index = tmpFileText.IndexOf("%USERPROFILE%\\");
                        // если в путь заложена дополнительная папка, а пользователь ОС Windows 7/Vista
                        if (index < 0)
                        {
                            // если ее вообще нет
                            index = tmpFileText.IndexOf("Wallpaper");
                            if (index < 0)
                                throw new FileFormatException("file don't contain standart fields");

                            imageBackground = tmpFileText.Substring(index);
                            // отсекаем лишние символы после пути
                            index = imageBackground.IndexOf("\r");
                            imageBackground = imageBackground.Substring(0, index);
                            // проверим, может это стандартная тема XP
                            if (imageBackground.Contains("SystemRoot"))
                            {
                                index = imageBackground.IndexOf("\\");
                                imageBackground = Environment.ExpandEnvironmentVariables("%SystemRoot%") + imageBackground.Substring(index);
                            }
                            else // если это устанавливаемая
                            {
                                // отсекаем все что до пути
                                index = imageBackground.IndexOf("=");
                                imageBackground = imageBackground.Substring(index + 1);
                            }
                        }
                        else // если путь определен с дополнительной папкой и у нас пользователь ОС Windows XP
                        {
                            index = tmpFileText.IndexOf("Wallpaper");
                            if (index < 0)
                                throw new FileFormatException("file don't contain standart fields");

                            imageBackground = tmpFileText.Substring(index);
                            // отсекаем лишние символы после пути
                            index = imageBackground.IndexOf("\r");
                            imageBackground = imageBackground.Substring(0, index);
                            // отсекаем все что до пути
                            index = imageBackground.IndexOf("Themes\\");
                            if (index < 0) // путь без папки Themes оставляем как есть
                                imageBackground = imageBackground.Substring(imageBackground.IndexOf("=") + 1);
                            else
                                imageBackground = Common.Instance.UserThemesPath + imageBackground.Substring(index + "Themes".Length);
                        }
                       
                        // Unlike the folder scan, no image is loaded here, so a missing wallpaper
                        // file does not cause null. UrlImage and UrlFile hold local paths, and
                        // Hash is empty.
                        Core.BusinessObjects.XmlRpc.Theme tmpTheme = new Core.BusinessObjects.XmlRpc.Theme();
                        tmpTheme.UrlImage = imageBackground;
                        tmpTheme.UrlFile = tmpFile;

                        tmpTheme.Name = tmpName;
                        tmpTheme.RealThemeName = Path.GetFileNameWithoutExtension(tmpFile);

                        tmpTheme.Date = DateTime.Now;
                        tmpTheme.Rate = 0;
                        tmpTheme.Hash = String.Empty;

                        return tmpTheme;
                    }
                    catch
                    {
                        return null;
                    }
                }
            }
            // When no file with that name exists under dir, the result is null, the same as a
            // parse failure.
            return null;
        }
    }
}
