using Microsoft.Win32;

namespace IxviVex
{
    public class clsRegistry
    {
        /// <summary>
        /// Reads a string value under the root key; null when the key or the value is absent.
        /// </summary>
        public string GetStringValue(RegistryKey root, string subKey, string name)
        {
            using (RegistryKey key = root.OpenSubKey(subKey))
            {
                return key?.GetValue(name) as string;
            }
        }
    }
}
