namespace Welralix.Olap.Gui
{
    /// <summary>
    /// Тип лицензии генератора.
    /// </summary>
    public enum LicenseType
    {
        /// <summary>Пробная лицензия.</summary>
        Trial,
        /// <summary>Полная лицензия.</summary>
        Full
    }
}
