// Stand-in for the third-party Manco.Licensing library (not served by any registry): only the
// members that Welralix calls. The licence check stays in force: a licence of this stand-in is
// never valid, whatever key, file or date it is given.
using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace Manco.Licensing
{
    public class License : System.ComponentModel.License
    {
        private readonly string systemInfo = ComputeSystemInfo();

        public Assembly CallingAssembly { get; set; }

        public Assembly LicensedAssembly { get; set; }

        /// <summary>Holds what is set; it never makes the licence valid.</summary>
        public string ActivationKey { get; set; }

        public bool IsValid
        {
            get { return false; }
        }

        public bool IsEvaluation
        {
            get { return true; }
        }

        public bool IsExpired
        {
            get { return true; }
        }

        public TimeSpan DaysLeft
        {
            get { return TimeSpan.Zero; }
        }

        /// <summary>The identity of this machine that an activation key is bound to.</summary>
        public string SystemInfo
        {
            get { return systemInfo; }
        }

        public override string LicenseKey
        {
            get { return ActivationKey; }
        }

        /// <summary>This licence carries no custom values.</summary>
        public string GetCustomValue(string name)
        {
            return null;
        }

        public override void Dispose()
        {
        }

        private static string ComputeSystemInfo()
        {
            string machine = Environment.MachineName + "|" + Environment.ProcessorCount + "|" + Environment.OSVersion.Platform;
            byte[] hash;
            using (SHA1 sha = SHA1.Create())
            {
                hash = sha.ComputeHash(Encoding.UTF8.GetBytes(machine));
            }
            StringBuilder result = new StringBuilder();
            for (int i = 0; i < 10; i++)
            {
                if (i > 0 && i % 2 == 0) result.Append('-');
                result.Append(hash[i].ToString("X2"));
            }
            return result.ToString();
        }
    }
}
