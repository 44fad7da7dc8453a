using System;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>A test module (plug-in) as the host sees it.</summary>
    public interface IModule
    {
        IModuleController ModuleController { get; }

        ModuleId ModuleId { get; }

        Guid Guid { get; }

        string Name { get; }

        string ShortName { get; }

        FrameworkElement View { get; }

        FrameworkElement Icon { get; }

        /// <summary>Start parameters of the module, e.g. the test to select first.</summary>
        IList<object> Parameters { get; set; }

        ITest SelectedTest { get; set; }

        bool IsAvailable { get; }

        /// <summary>The print elements the module adds to printing; null for none.</summary>
        Type[] PrintElements { get; }

        IKeyboardHandler KeyboardHandler { get; set; }

        /// <summary>The module's hardware, null when it has none.</summary>
        IHardware TryGetHardware();

        void Preload();

        void Activate();

        void Deactivate();
    }
}
