namespace Core.BusinessObjects.Interfaces
{
    /// <summary>
    /// Тема пользовательского интерфейса (библиотечная или с сервера)
    /// </summary>
    public interface ITheme
    {
    }
}
