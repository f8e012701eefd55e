// Stand-in for the third-party Manco.Licensing library's activation service (not served by any
// registry, and no activation server is reachable): it always refuses.
using System;

namespace Manco.Licensing
{
    public static class ActivationService
    {
        /// <summary>
        /// Asks the activation service number <paramref name="serviceIndex"/> for the key that
        /// activates <paramref name="licenseContent"/> on the machine <paramref name="systemInfo"/>.
        /// </summary>
        public static string RequestActivationKey(int serviceIndex, string systemInfo, byte[] licenseContent)
        {
            throw new InvalidOperationException(string.Format("Сервис активации {0} отказал: активация для {1} невозможна.", serviceIndex, systemInfo));
        }
    }
}
