namespace Core.BusinessObjects.XmlRpc
{
    /// <summary>
    /// Хэш категории тем
    /// </summary>
    public sealed class CategoryHash
    {
        /// <summary>
        /// ID категории
        /// </summary>
        public int ID = 0;
        /// <summary>
        /// Хэш частицы категории
        /// </summary>
        public string Hash = string.Empty;
    }
}
