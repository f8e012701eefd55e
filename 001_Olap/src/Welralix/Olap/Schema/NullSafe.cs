namespace Welralix.Olap.Schema
{
    /// <summary>
    /// Замена отсутствующих значений пустыми.
    /// </summary>
    public static class NullSafe
    {
        /// <summary>
        /// Возвращает массив или, вместо null, пустой массив.
        /// </summary>
        public static T[] ArrayOrEmpty<T>(T[] array)
        {
            return array ?? new T[0];
        }
    }
}
