// Plain stand-in for the CAD host's add-in preference helpers (namespace InventorAddInUtils).
// Preference files, their keys and values are kept in memory for the life of the process.
using System;
using System.Collections.Generic;

namespace InventorAddInUtils
{
    public class PreferenceFile : IDisposable
    {
        private readonly string m_name;

        public PreferenceFile(bool readOnly, string name, bool roaming)
        {
            m_name = name;
        }

        public string Id()
        {
            return m_name;
        }

        public void Dispose()
        {
        }
    }

    public static class Preferences
    {
        private static readonly Dictionary<string, IntPtr> s_keys = new Dictionary<string, IntPtr>();
        private static readonly List<Dictionary<string, object>> s_values = new List<Dictionary<string, object>>();

        /// <summary>Returns 0 and the key's handle for an existing key, non-zero otherwise.</summary>
        public static int OpenKey(string fileId, string key, ref IntPtr hKey)
        {
            if (!s_keys.TryGetValue(fileId + "\\" + key, out IntPtr found))
            {
                return 1;
            }
            hKey = found;
            return 0;
        }

        public static int CreateKey(string fileId, string key, ref IntPtr hKey)
        {
            s_values.Add(new Dictionary<string, object>());
            hKey = new IntPtr(s_values.Count);
            s_keys[fileId + "\\" + key] = hKey;
            return 0;
        }

        public static int Read(IntPtr hKey, string name, ref string value)
        {
            return Read<string>(hKey, name, ref value);
        }

        public static int Read(IntPtr hKey, string name, ref int value)
        {
            return Read<int>(hKey, name, ref value);
        }

        public static int Write(IntPtr hKey, string name, object value)
        {
            s_values[hKey.ToInt32() - 1][name] = value;
            return 0;
        }

        private static int Read<T>(IntPtr hKey, string name, ref T value)
        {
            if (!s_values[hKey.ToInt32() - 1].TryGetValue(name, out object stored))
            {
                return 1;
            }
            value = (T)stored;
            return 0;
        }
    }
}
