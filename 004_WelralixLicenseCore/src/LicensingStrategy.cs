using System;

namespace Welralix.License.Core
{
    /// <summary>
    /// Схема лицензирования продукта.
    /// </summary>
    public enum LicensingStrategy
    {
        /// <summary>Схема не задана.</summary>
        None,
        /// <summary>Лицензия продукта создаётся поставщиком, названным в атрибуте.</summary>
        Adaptive
    }

    /// <summary>
    /// Помечает сборку как продукт, защищённый схемой лицензирования.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class LicensingStrategyAttribute : Attribute
    {
        public LicensingStrategyAttribute(LicensingStrategy strategy, Type licenseProviderType)
        {
            Strategy = strategy;
            LicenseProviderType = licenseProviderType;
        }

        public LicensingStrategy Strategy { get; private set; }

        /// <summary>Тип продукта, реализующий <see cref="ILicenseKeyProviderEx"/>.</summary>
        public Type LicenseProviderType { get; private set; }
    }

    /// <summary>
    /// Лицензия не может быть создана, применена или активирована.
    /// </summary>
    [Serializable]
    public class LicenseException : Exception
    {
        public LicenseException(string message) : base(message)
        {
        }

        public LicenseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
