/*
 * Describes one theme as the application shows it: its ID, display and file names, server URLs,
 * local file path, category IDs, date, rating, file hash and a loaded preview image. The
 * parameterless constructor leaves every property at its default, for callers that set them one by
 * one. The full constructor copies its arguments, leaves UrlImage unset, and turns the image path
 * into a frozen bitmap.
 */
using System;
using System.Windows.Media;
using Core.BusinessObjects.Interfaces;

namespace Core.BusinessObjects
{
    /// <summary>
    /// Класс, отражающий библиотечную тему пользовательского интерфейса
    /// </summary>
    public sealed class Theme: ITheme
    {
        #region Public fields

        public int ID { get; set; }
        public string Name { get; set; }
        public string RealThemeName { get; set; }

        public string UrlImage { get; set; }
        public string UrlFile { get; set; }

        public ImageSource Image { get; set; }
        public string FilePath { get; set; }

        /// <summary>
        /// Хэш файла .theme
        /// </summary>
        public string Hash { get; set; }

        public int CategoryID { get; set; }
        public int RealCategoryID { get; set; }

        /// <summary>
        /// Дата и время последнего обновления темы
        /// </summary>
        public DateTime Date { get; set; }
        public int Rate { get; set; }

        #endregion

        #region Constructors
        public Theme()
        {
        }

        public Theme(
                int id,
                string name,
                string realThemeName,
                string urlFile,
                string imagePath,
                string filePath,
                int categoryID,
                int realCategoryID,
                DateTime date,
                int rate,
                string hash)
        {
            this.ID = id;
            this.Name = name;
            this.RealThemeName = realThemeName;
            this.UrlFile = urlFile;

            this.FilePath = filePath;

            this.CategoryID = categoryID;
            this.RealCategoryID = realCategoryID;
            this.Date = date;
            this.Rate = rate;
            // A null or empty imagePath leaves Image null. A non-empty path to a missing file
            // throws FileNotFoundException from GetImageFromMemory, and OSModel's scan relies on
            // this to drop themes whose wallpaper is absent.
            if (!string.IsNullOrEmpty(imagePath))
                this.Image = Common.Instance.GetImageFromMemory(imagePath);

            // Freezing makes the bitmap read-only, which WPF requires before it can be used from a
            // thread other than the one that created it. The null check covers both a skipped path
            // and a failed read.
            if (this.Image != null)
                this.Image.Freeze();

            this.Hash = hash;
        }  
        #endregion

    }
}
