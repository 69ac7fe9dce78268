using CookComputing.XmlRpc;

namespace Core.BusinessObjects.XmlRpc
{
    /// <summary>
    /// Класс, отражающий категорию темы
    /// </summary>
    public sealed class Category
    {
        /// <summary>
        /// ID категории
        /// </summary>
        public int ID = 0; 
        /// <summary>
        /// Имя категории
        /// </summary>
        public string Name = string.Empty;
        /// <summary>
        /// Полное имя файла с картинкой, отражающей данную категорию
        /// </summary>
        public string ImageByte = string.Empty;
        /// <summary>
        /// Полное имя картинки, отражающей данную категорию в интерактивном режиме
        /// </summary>
        public string UrlImage = string.Empty;
        /// <summary>
        /// Хэш сумма файла категории
        /// </summary>
        public string Hash = string.Empty;
    }
}
