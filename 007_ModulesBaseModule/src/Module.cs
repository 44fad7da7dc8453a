/*
 * The abstract base every module derives from. It holds the controller, module id, a guid and
 * localized long and short names, and leaves the view model, icon, availability and
 * Activate/Deactivate to subclasses. View is taken from the view model and is null while ViewModel
 * is null. The hooks TryGetHardware, PrintElements and Preload default to no hardware, no print
 * elements and no work.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Seldavex.MvvmTools.Converters;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;
using Common.Interfaces.ModuleInterface;
using Modules.BaseModule.ViewModels;
using static Seldavex.MvvmTools.Converters.EnumLocalizationConverter;

namespace Modules.BaseModule
{
    public abstract class Module : IModule
    {
        protected readonly IModuleController m_moduleController;

        protected readonly ModuleId m_moduleId;
        /// <summary>
        /// The constructor always reassigns this field, so this initial Guid is replaced.
        /// </summary>
        protected readonly Guid m_guid = Guid.NewGuid();
        protected readonly string m_name;
        protected readonly string m_shortName;
        protected IKeyboardHandler m_keyboardHandler;

        public Module(IModuleController moduleController, ModuleId moduleId, string name = null, Guid? guid = null)
        {
            m_moduleController = moduleController;
            m_moduleId = moduleId;
            // A caller-supplied name wins, and otherwise the localized text of the module id is
            // used. The short name always comes from the "short" localization of the id and
            // ignores the name argument.
            m_name = name ?? EnumLocalizationConverter.Convert(moduleId);
            m_shortName = EnumLocalizationConverter.Convert(moduleId, "short");
            // With no guid passed, each instance gets a new random one, so two modules with the
            // same id still differ by Guid.
            m_guid = guid ?? Guid.NewGuid();
        }

        public IModuleController ModuleController => m_moduleController;
        public ModuleId ModuleId => m_moduleId;
        public Guid Guid => m_guid;
        public string Name => m_name;
        public string ShortName => m_shortName;
        public virtual FrameworkElement View => ViewModel?.View;
        public IList<object> Parameters { get; set; }

        public abstract BaseModuleViewModel ViewModel { get; }
        public abstract FrameworkElement Icon { get; }
        public virtual IHardware TryGetHardware() => null;
        public ITest SelectedTest { get; set; }
        public abstract bool IsAvailable { get; }

        public virtual Type[] PrintElements => null;

        public virtual void Preload()
        {

        }

        public abstract void Activate();
        public abstract void Deactivate();

        public IKeyboardHandler KeyboardHandler
        {
            get => m_keyboardHandler;
            set => m_keyboardHandler = value;
        }

    }
}
