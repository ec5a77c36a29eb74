using System.Reflection;
using Microsoft.Win32;

namespace Dazzle
{
    public static class ConfigUtils
    {
        /// <summary>
        /// Product name of the hosting program, else the name of its assembly.
        /// </summary>
        public static string GetBrandName()
        {
            var entryAssembly = Assembly.GetEntryAssembly();
            var product = entryAssembly?.GetCustomAttribute<AssemblyProductAttribute>()?.Product;
            return string.IsNullOrEmpty(product) ? entryAssembly?.GetName().Name : product;
        }

        /// <summary>
        /// Returns the value as a string, or null when the key or the value is missing. Registry
        /// errors are left to the caller.
        /// </summary>
        public static string ReadRegistryValue(RegistryKey root, string subKeyPath, string valueName)
        {
            using (RegistryKey key = root.OpenSubKey(subKeyPath))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }
    }
}
