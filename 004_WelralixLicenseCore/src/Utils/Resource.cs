namespace Welralix.License.Core.Utils
{
    /// <summary>
    /// Сообщения проверок путей.
    /// </summary>
    public static class Resource
    {
        public static string INCORRECT_FILE_NAME
        {
            get { return "Неверное имя файла."; }
        }
    }
}
