/*
 * Declares the portal's remote calls; XmlRpcProxyGen turns each call into an XML-RPC request named
 * after the method and sent to the XmlRpcUrl address. Categories and themes each have calls to get
 * one item, get several, get all hashes, get the last ID and add an item.
 */
using CookComputing.XmlRpc;
using Core.BusinessObjects.XmlRpc;

namespace Core.Models
{
    /// <summary>
    /// Удаленные методы портала тем, вызываемые по XML-RPC
    /// </summary>
    [XmlRpcUrl("http://themes-portal.example/coolthemes/xmlrpc.php")]
    public interface IThemeManagerWorker
    {
        double GetLatestVersion();
        string GetInstallerPath();

        #region Categories

        Category GetCategory(int id);
        int GetLastCategoryID();
        Category[] GetCategories(int[] array_id);
        Category[] GetAllCategories();
        CategoryHash[] GetCategoriesHashes();
        bool AddNewCategory(Category category);

        #endregion

        #region Themes

        Theme GetTheme(int id);
        int GetLastThemID();
        Theme[] GetThemes(int[] array_id);
        ThemeHash[] GetThemesHashes();
        /// <summary>
        /// Returns the chosen themes' files packed into one zip archive, as PortalTests reads it.
        /// </summary>
        byte[] GetArchivThemes(int[] array_id);
        bool AddNewTheme(Theme theme);

        #endregion
    }
}
