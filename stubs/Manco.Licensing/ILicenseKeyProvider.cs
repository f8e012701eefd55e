// Stand-in for the third-party Manco.Licensing library (not served by any registry): only the
// members that Welralix calls.
namespace Manco.Licensing
{
    /// <summary>
    /// Supplies the licensing library with the folder of a product's licence file.
    /// </summary>
    public interface ILicenseKeyProvider
    {
        string GetLicensePath();
    }
}
