/*
 * Maps the IRegistry calls onto the Windows registry. Every read goes through ReadValue, which
 * opens the sub-key read-only under the chosen hive and casts the object it returns. A missing
 * key, a missing value or a value of another kind reads as null, or as 0 for a DWORD. Every write
 * goes through WriteValue, which creates the sub-key where needed and sets the value with an
 * explicit kind. After that write it logs a debug line, but only when a logger was given; reads
 * never log.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using Com.HP.App.HPTools.LogTools;

namespace Com.HP.App.HPTools.Registry
{
    /// <summary>
    /// IRegistry over Microsoft.Win32.Registry.
    /// </summary>
    public class RegistryImpl : IRegistry
    {
        private readonly ILogger m_logger;

        /// <param name="logger">Logs each value written; may be null.</param>
        public RegistryImpl(ILogger logger)
        {
            m_logger = logger;
        }

        public string ReadStringValue(RegistryHive hive, string path, string name)
        {
            return ReadValue(hive, path, name) as string;
        }

        public List<string> ReadMultiStringValue(RegistryHive hive, string path, string name)
        {
            string[] values = ReadValue(hive, path, name) as string[];
            // Only a REG_MULTI_SZ comes back as string[]; no value, or one of another kind, gives
            // null here, not an empty list as GetSubKeyNames does.
            return (values == null) ? null : new List<string>(values);
        }

        /// <returns>The value, or 0 where there is none.</returns>
        public uint ReadDwordValue(RegistryHive hive, string path, string name)
        {
            object value = ReadValue(hive, path, name);
            // The registry hands a DWORD back as a signed int, so its bits are reinterpreted: a
            // stored -1 reads as 4294967295. A QWORD (a boxed long) or a string is not an int and
            // reads as 0, the same as a missing value.
            return (value is int) ? unchecked((uint)(int)value) : 0;
        }

        public List<string> GetSubKeyNames(RegistryHive hive, string path)
        {
            using (RegistryKey key = BaseKey(hive).OpenSubKey(path))
            {
                return (key == null) ? new List<string>() : new List<string>(key.GetSubKeyNames());
            }
        }

        /// <summary>
        /// True where the key holds a value of that name.
        /// </summary>
        public bool DoesRegistryKeyExist(RegistryHive hive, string path, string name)
        {
            // Both a missing key and a missing value give false; a value of any kind counts as
            // present.
            return ReadValue(hive, path, name) != null;
        }

        public void SetStringValue(RegistryHive hive, string path, string name, string value)
        {
            WriteValue(hive, path, name, value, RegistryValueKind.String);
        }

        public void SetMultiStringValue(RegistryHive hive, string path, string name, List<string> value)
        {
            // ToArray runs before anything is written, so a null list throws and leaves the
            // registry unchanged.
            WriteValue(hive, path, name, value.ToArray(), RegistryValueKind.MultiString);
        }

        public void SetDwordValue(RegistryHive hive, string path, string name, uint value)
        {
            // SetValue takes a DWORD as an Int32, so the bits are reinterpreted: 4294967295 is
            // written as -1, and ReadDwordValue turns it back into 4294967295.
            WriteValue(hive, path, name, unchecked((int)value), RegistryValueKind.DWord);
        }

        private static RegistryKey BaseKey(RegistryHive hive)
        {
            // Any hive other than LocalMachine maps to CurrentUser.
            return (hive == RegistryHive.LocalMachine) ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
        }

        private static object ReadValue(RegistryHive hive, string path, string name)
        {
            using (RegistryKey key = BaseKey(hive).OpenSubKey(path))
            {
                return (key == null) ? null : key.GetValue(name);
            }
        }

        private void WriteValue(RegistryHive hive, string path, string name, object value, RegistryValueKind kind)
        {
            // CreateSubKey opens the key writable and creates any missing parts of the path.
            using (RegistryKey key = BaseKey(hive).CreateSubKey(path))
            {
                key.SetValue(name, value, kind);
            }
            // The log line comes after the write, so a write that throws is never logged.
            if (m_logger != null)
            {
                m_logger.LogInfo(string.Format("Registry {0}\\{1}: {2} set", hive, path, name), LogMessageType.Debug);
            }
        }
    }
}
