// Stand-in for the third-party Manco.Licensing library (not served by any registry): only the
// members that Welralix calls.
using System;
using System.ComponentModel;

namespace Manco.Licensing
{
    /// <summary>
    /// The provider named by a product's [LicenseProvider]; it gives a licence that is never valid.
    /// </summary>
    public class LicenseProvider : System.ComponentModel.LicenseProvider
    {
        public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            return new License();
        }
    }
}
