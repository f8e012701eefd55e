using System.Globalization;

/// <summary>
/// Keeps the program's hidden strings hidden: the text of an id is not decoded here, and
/// LookupText answers the id itself in decimal, so every name, SQL, MDX and log text built from a
/// hidden string carries that number instead.
/// </summary>
internal static class StringResolver
{
    internal static string LookupText(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
