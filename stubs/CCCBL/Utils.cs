// Plain stand-in for the material key lookup of another library of the product, which cannot be had
// (namespace ManagedIndexer, loaded by name from the assembly CCCBL). The mapping it stands for: a
// material reference key is the text "Material:" followed by the material's internal name, and the
// internal name is what follows that prefix. Any other key names no material and gives "".
using System;

namespace ManagedIndexer
{
    public static class Utils
    {
        private const string MaterialKeyPrefix = "Material:";

        public static string IntNameFromRefKey(string refKey)
        {
            if (refKey == null || !refKey.StartsWith(MaterialKeyPrefix, StringComparison.Ordinal))
                return string.Empty;
            return refKey.Substring(MaterialKeyPrefix.Length);
        }
    }
}
