/*
 * Finds the user's licence file under a fixed name in the provider's GetLicensePath folder;
 * HasUserLicense only checks that the file exists.
 */
using System.IO;
using Manco.Licensing;

namespace Welralix.License.Core.Utils
{
    /// <summary>
    /// Файл лицензии пользователя в папке, которую называет поставщик лицензии.
    /// </summary>
    public static class LicenseUtils
    {
        /// <summary>
        /// This name is fixed, while SetNewLicense writes the provider's LicenseFileName, so both
        /// mean the same file only when that property is license.lic.
        /// </summary>
        public const string UserLicenseFileName = "license.lic";

        public static bool HasUserLicense(ILicenseKeyProvider licenseKeyProvider)
        {
            return GetUserLicenseInfo(licenseKeyProvider).Exists;
        }

        public static FileInfo GetUserLicenseInfo(ILicenseKeyProvider licenseKeyProvider)
        {
            return new FileInfo(Path.Combine(licenseKeyProvider.GetLicensePath(), UserLicenseFileName));
        }
    }
}
