using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;

using log4net;
using Welralix.License.Core;
using Welralix.License.Core.Utils;
using Manco.Licensing;
using ILicenseKeyProvider = Manco.Licensing.ILicenseKeyProvider;

using Welralix.Olap.Gui;

namespace Welralix.Olap.Licensing
{
    /// <summary>
    /// Класс, описывающий лицензию для Cube Solution.
    /// </summary>
    [LicenseProvider(typeof(Manco.Licensing.LicenseProvider))]
    public class GeneratorLicense : ILicenseKeyProviderEx, ILicenseKeyProvider
    {
        #region Fields

        /// <summary>
        /// Текущий тип лицензии.
        /// </summary>
        private LicenseType _type;

        /// <summary>
        /// A value indicating, whether license is valid or not.
        /// </summary>
        private bool _isValid;

        /// <summary>
        /// Логгер.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Объект базовой лицензии.
        /// </summary>
        private readonly Manco.Licensing.License _license;

        /// <summary>
        /// Является ли текущая лицензия тестовой.
        /// </summary>
        private bool _isEvaluation = true;

        /// <summary>
        /// Количество дней до окончания текущей лицензии.
        /// </summary>
        private TimeSpan _daysLeft = TimeSpan.MinValue;

        /// <summary>
        /// Текущий ключ активации.
        /// </summary>
        private string _activationKey;

        /// <summary>
        /// Истекла ли текущая лицензия.
        /// </summary>
        private bool _isExpired = true;
        #endregion

        #region Constructor
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="GeneratorLicense"/>.
        /// </summary>
        public GeneratorLicense()
        {
            // Any failure while validating leaves _license null. The class then reports defaults
            // instead of throwing from the constructor.
            try
            {
                Type type = typeof(GeneratorLicense);
                // Validate calls back into this object through the key-provider members below.
                // Those must not depend on fields that are set later.
                _license = (Manco.Licensing.License)System.ComponentModel.LicenseManager.Validate(type, this);
                // Both the calling and the licensed assembly are set to this assembly, so the
                // check is tied to this library.
                _license.CallingAssembly = type.Assembly;
                _license.LicensedAssembly = type.Assembly;
            }
            catch (Exception ex)
            {
                _license = null;
                _logger.Error(ex.Message, ex);
            }
            // Runs on both the success and the failure path, so the cached fields are always
            // filled before first use.
            AssignPropertyValues();
        }
        #endregion

        #region ILicenseKeyProviderEx Members

        /// <inheritdoc/>
        public string LicenseParameters
        {
            // Fixed strings handed to the licensing library. Changing them changes which licence
            // matches.
            get { return "OLAP-MANAGER"; }
        }

        /// <inheritdoc/>
        public string LicenseKey
        {
            get { return "CUBE-SOLUTION-2012"; }
        }

        /// <inheritdoc/>
        public string LicenseFileName
        {
            get
            {
                string fileName = "license.lic";
                // A user licence file, when one exists, overrides the default file name.
                if (LicenseUtils.HasUserLicense(this))
                {
                    fileName = LicenseUtils.GetUserLicenseInfo(this).FullName;
                }
                return fileName;
            }
        }

        /// <inheritdoc/>
        public bool BypassExpirationCheck
        {
            // Expiry is not enforced during validation. Callers have to read IsExpired themselves.
            get { return true; }
        }

        /// <inheritdoc/>
        public bool UseMachineKeyStore
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public bool EmbeddedOnly
        {
            // Only the embedded licence is used when no user licence file exists. This mirrors the
            // LicenseFileName logic above.
            get { return !LicenseUtils.HasUserLicense(this); }
        }

        /// <inheritdoc/>
        public bool BypassSignatureForEmbedded
        {
            get { return false; }
        }

        /// <inheritdoc/>
        public int ServiceIndex
        {
            // Fixed settings for the licensing library. Their meaning is defined there.
            get { return 1; }
        }

        /// <inheritdoc/>
        public int ProtectedStorage
        {
            get { return 2; }
        }

        /// <inheritdoc/>
        public Assembly EmbeddedLicenseAssembly
        {
            get { return typeof(GeneratorLicense).Assembly; }
        }

        /// <inheritdoc/>
        public bool UseMachineProtectedStorage
        {
            get { return false; }
        }

        #endregion

        #region Methods to open access to Manco protected stuff.

        /// <summary>
        /// Возвращает тип лицензии.
        /// </summary>
        /// <returns>Тип лицензии.</returns>
        internal LicenseType GetLicenseType()
        {
            // These getters return values cached by AssignPropertyValues. They never query
            // _license directly.
            return _type;
        }

        /// <summary>
        /// Безопасно возвращает значение, указывающее, действительна ли лицензия или нет.
        /// </summary>
        /// <returns>Значение, указывающее, действительна ли лицензия или нет.</returns>
        /// <remarks>
        /// Если внутренний объект <see cref="Manco.Licensing.License"/> опознан как недействительный, 
        /// то мы возвращаем default(bool).
        /// </remarks>
        internal bool IsLicenseValid()
        {
            return _isValid;
        }

        /// <summary>
        /// Безопасно возвращает значение, указывающее, является ли лицензия тестовой или текущей.
        /// </summary>
        /// <returns>Значение, указывающее, является ли лицензия тестовой или текущей.</returns>
        /// <remarks>
        /// Если внутренний объект <see cref="Manco.Licensing.License"/> опознан как недействительный, 
        /// то мы возвращаем true.
        /// </remarks>
        internal bool IsEvaluation()
        {
            return _isEvaluation;
        }

        /// <summary>
        /// Безопасно возвращает значение, указывающее, истекла ли лицензия.
        /// </summary>
        /// <returns>Значение, указывающее, истекла ли лицензия.</returns>
        /// <remarks>
        /// Если внутренний объект <see cref="Manco.Licensing.License"/> опознан как недействительный, 
        /// то мы возвращаем true.
        /// </remarks>
        internal bool IsExpired()
        {
            return _isExpired;
        }

        /// <summary>
        /// Безопасно возвращает значение, указывающее, сколько времени осталось до окончания лицензии.
        /// </summary>
        /// <returns>Значение, указывающее, сколько времени осталось до окончания лицензии.</returns>
        /// <remarks>
        /// Если внутренний объект <see cref="Manco.Licensing.License"/> опознан как недействительный, 
        /// то мы возвращаем <see cref="TimeSpan.MinValue"/>.
        /// </remarks>
        internal TimeSpan GetDaysLeft()
        {
            return _daysLeft;
        }

        /// <summary>
        /// Безопасно возвращает значение, указывающее, какой ключ активации сейчас используется.
        /// </summary>
        /// <returns>Значение, указывающее, какой ключ активации сейчас используется.</returns>
        /// <remarks>
        /// Если внутренний объект <see cref="Manco.Licensing.License"/> опознан как недействительный, 
        /// то мы возвращаем <see cref="string.Empty"/>.
        /// </remarks>
        internal string GetActivationKey()
        {
            return _activationKey;
        }

        /// <summary>
        /// Безопасно устанавливает значение ключа активации лицензии.
        /// </summary>
        /// <param name="key">Ключ активации лицензии.</param>
        /// <remarks>
        /// Если внутренний объект <see cref="Manco.Licensing.License"/> опознан как недействительный, 
        /// то никакого присваивания не осуществляется.
        /// </remarks>
        internal void SetActivationKey(string key)
        {
            // With no license object the key is dropped silently and the cached values stay at
            // their defaults.
            if (_license != null)
            {
                _license.ActivationKey = key;
                // Refreshes the cache so that validity, expiry and type reflect the new key.
                AssignPropertyValues();
            }
        }

        /// <summary>
        /// Считывает со стороны объекта <see cref="Manco.Licensing.License"/> значения 
        /// основных параметров лицензии ввиду необходимости их одноразового кэширования 
        /// перед первым использованием.
        /// </summary>
        /// <remarks>
        /// Если внутренний объект <see cref="Manco.Licensing.License"/> опознан как недействительный, 
        /// то всем свойствам присваиваются значения базовые.
        /// </remarks>
        private void AssignPropertyValues()
        {
            // Trial is the fallback whenever the license is missing, the custom value is empty, or
            // the value is not a LicenseType name.
            _type = LicenseType.Trial;
            if (_license != null)
            {
                _isValid = _license.IsValid;
                _isEvaluation = _license.IsEvaluation;
                _daysLeft = _license.DaysLeft;
                _activationKey = _license.ActivationKey;
                _isExpired = _license.IsExpired;
                try
                {
                    // The type comes from a custom licence value. It is parsed without regard to
                    // case, so "full" and "Full" match the same name.
                    string customType = _license.GetCustomValue("$t");
                    if (!string.IsNullOrEmpty(customType))
                    {
                        _type = (LicenseType)Enum.Parse(typeof(LicenseType), customType, true);
                    }
                }
                catch (ArgumentException ex)
                {
                    _logger.Error(ex.Message, ex);
                }
            }
            else
            {
                // Fallback values when there is no license. They describe an invalid, expired
                // trial with no key.
                _isValid = false;
                _isEvaluation = true;
                _daysLeft = TimeSpan.MinValue;
                _activationKey = string.Empty;
                _isExpired = true;
            }
        }
        #endregion

        #region ILicenseKeyProvider Members
        /// <summary>
        /// Gets a full path to the directory which contains the license file.
        /// </summary>
        /// <returns>The full path to the directory which contains the license file.</returns>
        public string GetLicensePath()
        {
            // Machine-wide folder shared by all users. Writing here may need elevated rights.
            string dir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(dir, @"Welralix OLAP Manager");
        }
        #endregion
    }
}
