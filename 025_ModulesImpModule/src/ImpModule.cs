/*
 * Plugs the impedance module into the host. It reports fixed metadata, a cached icon and one
 * printable view model type, and hands activation to an ImpViewModel. That view model is created
 * on the first Activate and reused afterwards, so ViewModel and View stay null until then.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common.Config;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels.Impedance;
using Seldavex.MvvmTools.Controls;
using Hardware.Impedance;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.ImpModule.ViewModels;
using Modules.ImpModule.ViewModels.Reflex;
using Modules.ImpModule.ViewModels.Tymp;

namespace Modules.ImpModule
{
    public class ImpModule : Module
    {
        private ImpViewModel m_viewModel;
        private FrameworkElement m_icon;

        public ImpModule(IModuleController moduleController) : base(moduleController, ModuleId.Impedance, null, null)
        {
        }

        #region overrides

        public override BaseModuleViewModel ViewModel => m_viewModel;

        /// <summary>
        /// Created on the first read and cached, so every later read returns the same element.
        /// </summary>
        public override FrameworkElement Icon => m_icon ?? (m_icon = new ImpIcon());

        public override FrameworkElement View => m_viewModel?.View;

        public override bool IsAvailable => true;

        /// <summary>
        /// A new array is built on each read.
        /// </summary>
        public override Type[] PrintElements => new[] { typeof(PrintTympViewModel) };

        public override void Activate()
        {
            if (m_viewModel == null)
            {
                m_viewModel = new ImpViewModel(this);
            }

            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            m_viewModel?.Deactivate();
        }

        #endregion overrides
    }
}
