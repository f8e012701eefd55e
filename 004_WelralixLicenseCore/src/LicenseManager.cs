using System;
using System.IO;
using Manco.Licensing;

namespace Welralix.License.Core
{
    /// <summary>
    /// Создание, замена и активация лицензии продукта.
    /// </summary>
    public static class LicenseManager
    {
        /// <summary>
        /// Лицензия продукта, как её даёт поставщик из атрибута [LicenseProvider] его типа.
        /// </summary>
        public static Manco.Licensing.License CreateLicense(ILicenseKeyProviderEx licenseKeyProvider)
        {
            try
            {
                return (Manco.Licensing.License)System.ComponentModel.LicenseManager.Validate(licenseKeyProvider.GetType(), licenseKeyProvider);
            }
            catch (Exception ex)
            {
                throw new LicenseException("Не удалось создать лицензию: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Записывает файл лицензии туда, где его ищет поставщик, и применяет ключ активации.
        /// Новая лицензия остаётся в силе, только если она действительна; иначе прежний файл
        /// возвращается на место и бросается <see cref="LicenseException"/>.
        /// </summary>
        public static void SetNewLicense(ref Manco.Licensing.License license, ILicenseKeyProviderEx licenseKeyProvider, byte[] licenseContent, string activationKey)
        {
            string path = Path.Combine(licenseKeyProvider.GetLicensePath(), licenseKeyProvider.LicenseFileName);
            byte[] previous = File.Exists(path) ? File.ReadAllBytes(path) : null;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, licenseContent);

            Manco.Licensing.License newLicense = null;
            try
            {
                newLicense = CreateLicense(licenseKeyProvider);
                newLicense.ActivationKey = activationKey;
            }
            finally
            {
                if (newLicense == null || !newLicense.IsValid)
                {
                    if (previous != null)
                        File.WriteAllBytes(path, previous);
                    else
                        File.Delete(path);
                }
            }
            if (!newLicense.IsValid)
            {
                throw new LicenseException("Ключ активации не подходит к файлу лицензии.");
            }
            license = newLicense;
        }

        /// <summary>
        /// Запрашивает у сервиса активации ключ для файла лицензии на этой машине.
        /// </summary>
        /// <returns>Ключ активации, выданный сервисом.</returns>
        public static string ActivateNewLicense(ref Manco.Licensing.License license, ILicenseKeyProviderEx licenseKeyProvider, byte[] licenseContent)
        {
            string key;
            try
            {
                key = ActivationService.RequestActivationKey(licenseKeyProvider.ServiceIndex, license.SystemInfo, licenseContent);
            }
            catch (Exception ex)
            {
                throw new LicenseException("Активация не выполнена. " + ex.Message, ex);
            }
            SetNewLicense(ref license, licenseKeyProvider, licenseContent, key);
            return key;
        }
    }
}
