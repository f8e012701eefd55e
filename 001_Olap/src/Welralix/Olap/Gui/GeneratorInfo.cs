using System;
using System.Globalization;
using Welralix.Olap.Licensing;
using Welralix.Olap.Schema;

namespace Welralix.Olap.Gui
{
    /// <summary>
    /// Что строит генератор: схема пакета, папка результатов и лицензия.
    /// </summary>
    public class GeneratorInfo
    {
        /// <summary>
        /// Загружает схему и создает лицензию.
        /// </summary>
        public GeneratorInfo(string schemaFileName, string outputFolder)
        {
            Schema = PackageInfo.Load(schemaFileName);
            OutputFolder = outputFolder;
            License = new GeneratorLicense();
        }

        public PackageInfo Schema { get; private set; }

        public string OutputFolder { get; private set; }

        public GeneratorLicense License { get; private set; }

        /// <summary>
        /// Текст о лицензии для главной формы.
        /// </summary>
        public string getDisplayLicenseInfo()
        {
            // Only a valid license that is not an evaluation gets the short text. Every other case
            // gets the trial text with the days left.
            if (License.IsLicenseValid() && !License.IsEvaluation())
            {
                return string.Format(CultureInfo.CurrentCulture, "Лицензия: {0}.", License.GetLicenseType());
            }
            // A partial day is dropped and a negative count after expiry shows as 0. For example,
            // 2.7 days shows as 2 and -3.2 days shows as 0.
            double days = Math.Max(0, Math.Floor(License.GetDaysLeft().TotalDays));
            return string.Format(CultureInfo.CurrentCulture,
                "Лицензия: {0}, {1}. Осталось дней: {2}. Ограничения пробной версии действуют.",
                License.GetLicenseType(),
                License.IsExpired() ? "срок истек" : "пробная",
                days);
        }
    }
}
