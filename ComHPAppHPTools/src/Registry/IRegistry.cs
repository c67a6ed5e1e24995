using System.Collections.Generic;

namespace Com.HP.App.HPTools.Registry
{
    /// <summary>
    /// Registry hives the program reads and writes.
    /// </summary>
    public enum RegistryHive
    {
        LocalMachine,
        CurrentUser
    }

    /// <summary>
    /// Registry access; a missing key or value reads as null, missing sub-keys as an empty list.
    /// </summary>
    public interface IRegistry
    {
        string ReadStringValue(RegistryHive hive, string path, string name);
        List<string> ReadMultiStringValue(RegistryHive hive, string path, string name);
        uint ReadDwordValue(RegistryHive hive, string path, string name);
        List<string> GetSubKeyNames(RegistryHive hive, string path);
        bool DoesRegistryKeyExist(RegistryHive hive, string path, string name);
        void SetStringValue(RegistryHive hive, string path, string name, string value);
        void SetMultiStringValue(RegistryHive hive, string path, string name, List<string> value);
        void SetDwordValue(RegistryHive hive, string path, string name, uint value);
    }
}
