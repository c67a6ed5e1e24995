using System.Collections;

namespace Com.HP.App.HPTools
{
    /// <summary>
    /// A module the program starts, initializes with the other modules, and shuts down.
    /// </summary>
    public interface IStartupModule
    {
        void InitializeModule(Hashtable modules);
        void ShutDown();
        bool ModuleDisposed { get; }
    }
}
