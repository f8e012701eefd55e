/*
 * Read-only licence settings a product supplies on top of the base key-provider contract: file,
 * key, storage and checks to bypass.
 */
using System.Reflection;
using Manco.Licensing;

namespace Welralix.License.Core
{
    /// <summary>
    /// Параметры лицензии продукта, которые продукт передаёт библиотеке лицензирования.
    /// </summary>
    public interface ILicenseKeyProviderEx : ILicenseKeyProvider
    {
        string LicenseParameters { get; }
        string LicenseKey { get; }
        /// <summary>
        /// Combined with GetLicensePath to give the file that SetNewLicense writes and restores.
        /// </summary>
        string LicenseFileName { get; }
        bool BypassExpirationCheck { get; }
        bool UseMachineKeyStore { get; }
        bool EmbeddedOnly { get; }
        bool BypassSignatureForEmbedded { get; }
        /// <summary>
        /// ActivateNewLicense passes this to ActivationService.RequestActivationKey.
        /// </summary>
        int ServiceIndex { get; }
        int ProtectedStorage { get; }
        Assembly EmbeddedLicenseAssembly { get; }
        bool UseMachineProtectedStorage { get; }
    }
}
