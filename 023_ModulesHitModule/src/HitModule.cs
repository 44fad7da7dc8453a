/*
 * Module entry that the module controller works with under ModuleId.Hit. Before the first
 * Activate, ViewModel and View both return null. The icon is built on its first read and reused
 * after that. Deactivate stops the view model but never releases it, so a later Activate resumes
 * the same instance.
 */
using System;
using System.Windows;
using Common.Icons;
using Common.Interfaces.Enums;
using Common.Interfaces.ModuleInterface;
using Common.Print.ViewModels.Hit;
using Modules.BaseModule;
using Modules.BaseModule.ViewModels;
using Modules.HitModule.ViewModels;

namespace Modules.HitModule
{
    /// <summary>
    /// Module entry for hearing-instrument tests; the view model is created on first activation
    /// and kept across deactivations.
    /// </summary>
    public class HitModule : Module
    {
        private HitModuleViewModel m_viewModel;
        private FrameworkElement m_icon;

        public HitModule(IModuleController moduleController) : base(moduleController, ModuleId.Hit)
        {
        }

        public override BaseModuleViewModel ViewModel => m_viewModel;

        /// <summary>
        /// The icon is created only once, on the first read of this property.
        /// </summary>
        public override FrameworkElement Icon => m_icon ?? (m_icon = new HitIcon());

        /// <summary>
        /// The view comes from the view model, so it is null until Activate has run.
        /// </summary>
        public override FrameworkElement View => m_viewModel?.View;

        public override bool IsAvailable => true;

        /// <summary>
        /// Four print element view model types are listed, and a new array is returned on each
        /// read.
        /// </summary>
        public override Type[] PrintElements => new[] { typeof(HitGraphPrintElementViewModel), typeof(HitTablePrintElementViewModel), typeof(HitInputOutputGraphPrintElementViewModel), typeof(HitAttackReleaseGraphPrintElementViewModel) };

        public override void Activate()
        {
            // The ??= keeps one view model for the module's lifetime and hands it the module
            // itself.
            m_viewModel ??= new HitModuleViewModel(this);
            m_viewModel.Activate();
        }

        public override void Deactivate()
        {
            // Calling Deactivate before any Activate does nothing, because of the null check.
            m_viewModel?.Deactivate();
        }
    }
}
