/*
 * Carries theme data with the image kept as a string (ImageByte or UrlImage) rather than a bitmap,
 * and the date held both as a DateTime and as a UnixDateTime string. OSModel.GetInstalledTheme
 * fills one from a local .theme file.
 */
using System;
using CookComputing.XmlRpc;
using Core.BusinessObjects.Interfaces;


namespace Core.BusinessObjects.XmlRpc
{
    public sealed class Theme: ITheme
    {
        #region Public Fileds

        public int ID { get; set; }
        public string Name { get; set; }
        public string RealThemeName { get; set; }

        public string ImageByte { get; set; }
        public string UrlImage { get; set; }
        public string UrlFile { get; set; }

        public int CategoryID { get; set; }
        public string Hash { get; set; }

        public DateTime Date { get; set; }
        public string UnixDateTime { get; set; }

        public int Rate { get; set; }

        #endregion

        #region Constructors

        public Theme()
        { }

        #endregion
    }
}
