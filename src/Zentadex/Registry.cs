/*
 * Keeps string settings under one key of the current user's registry hive.
 */
namespace Zentadex
{
    // settings as string values under HKEY_CURRENT_USER\Software\Zentadex\Busylight HTTP
    class Registry
    {
        private const string keyname = @"Software\Zentadex\Busylight HTTP";

        internal static string GetStringValue(string name, string defaultvalue = "")
        {
            using (var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(keyname))
            {
                // A missing key, a missing value or a value that is not a string all give
                // defaultvalue.
                return key?.GetValue(name) as string ?? defaultvalue;
            }
        }

        internal static void SetStringValue(string name, string value)
        {
            // CreateSubKey opens the key for writing and creates it first if it is absent.
            using (var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(keyname))
            {
                key.SetValue(name, value);
            }
        }
    }
}
