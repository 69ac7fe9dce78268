namespace Core.BusinessObjects.XmlRpc
{
    /// <summary>
    /// Хэш темы 
    /// </summary>
    public sealed class ThemeHash
    {
        /// <summary>
        /// ID темы
        /// </summary>
        public int ID = 0;
        /// <summary>
        /// Хэш части темы
        /// </summary>
        public string Hash = string.Empty;
    }
}
