using CookComputing.XmlRpc;
using Core.BusinessObjects.XmlRpc;

namespace Core.Models
{
    /// <summary>
    /// Класс, инкапсулирующий удаленную работу над темами
    /// </summary>
    public sealed class XmlRpc
    {
        /// <summary>
        /// Every method builds a fresh proxy and sets no URL, so XML-RPC.NET takes the endpoint
        /// from the XmlRpcUrl attribute on IThemeManagerWorker. Nothing here catches errors, so
        /// XmlRpcFaultException and WebException reach the caller.
        /// </summary>
        private XmlRpc() { }

        #region Static and fields

        private static XmlRpc _xmlRpc = null;

        /// <summary>
        /// Единственный экземпляр
        /// </summary>
        public static XmlRpc Instance
        {
            get
            {
                if (_xmlRpc == null) _xmlRpc = new XmlRpc();
                return _xmlRpc;
            }
        }

        #endregion

        /// <summary>
        /// Получить последнюю версию приложения
        /// </summary>
        /// <returns>Последняя версия</returns>
        public double GetLatestVersion()
        {
            // The version travels as a double. Compared as numbers, 1.10 sorts below 1.9.
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetLatestVersion();
        }

        /// <summary>
        /// Получить путь к инсталятору на сервере
        /// </summary>
        /// <returns>Путь к инсталятору</returns>
        public string GetInstallerPath()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetInstallerPath();
        }

        #region Categories

        /// <summary>
        /// Получить категорию по ID
        /// </summary>
        /// <param name="id">ID категории</param>
        /// <returns>Категория</returns>
        public Category GetCategory(int id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetCategory(id);
        }
        /// <summary>
        /// Получить ID последней категории
        /// </summary>
        /// <returns>ID последней категории</returns>
        public int GetLastCategoryID()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetLastCategoryID();
        }
        /// <summary>
        /// Получить категории по их ID
        /// </summary>
        /// <param name="array_id">Массив ID категорий</param>
        /// <returns>Массив категорий</returns>
        public Category[] GetCategories(int[] array_id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetCategories(array_id);
        }

        /// <summary>
        /// Получить все категоии
        /// </summary>
        /// <returns>Все категории</returns>
        public Category[] GetAllCategories()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetAllCategories();
        }

        #endregion

        #region Themes

        /// <summary>
        /// Получить тему по ее ID
        /// </summary>
        /// <param name="id">ID темы</param>
        public Theme GetTheme(int id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetTheme(id);
        }

        #endregion

        #region FEATURE (ADD functions)
        /// <summary>
        /// The bool is the server's answer; a refusal returns false and does not throw.
        /// </summary>
        public bool AddNewCategory(Category category)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.AddNewCategory(category);
        }
        public bool AddNewTheme(Theme theme)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.AddNewTheme(theme);
        }
        #endregion

        /// <summary>
        /// Получить хэши категорий
        /// </summary>
        /// <returns>Список хэшей категорий</returns>
        public CategoryHash[] GetCategoriesHashes()
        {
            // Each item carries only ID and Hash, a much smaller reply than full categories.
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetCategoriesHashes();
        }
        /// <summary>
        /// Получить хэши тем
        /// </summary>
        /// <returns>Список хэшей тем</returns>
        public ThemeHash[] GetThemesHashes()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetThemesHashes();
        }
    
        /// <summary>
        /// Получить ID последней темы
        /// </summary>
        /// <returns>ID последней темы</returns>
        public int GetLastThemID()
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetLastThemID();
        }
        /// <summary>
        /// Получить темы по их ID
        /// </summary>
        /// <param name="array_id">Массив ID тем</param>
        /// <returns>Массив тем</returns>
        public Theme[] GetThemes(int[] array_id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            return proxy.GetThemes(array_id);
        }

        /// <summary>
        /// Получить архив тем с имеющимися на сервере по их ID
        /// </summary>
        /// <param name="array_id">Массив ID тем</param>
        /// <returns>Массив байт - архив файлов тем, имеющихся на сервере</returns>
        public byte[] GetArchivThemes(int[] array_id)
        {
            IThemeManagerWorker proxy = XmlRpcProxyGen.Create<IThemeManagerWorker>();
            // The archive arrives as one XML-RPC base64 value and is held entirely in memory.
            // Encoding grows it by a third on the wire, for example 3 MB becomes 4 MB.
            return proxy.GetArchivThemes(array_id);
        }
    }
};
