/*
 * Holds one selectable row in the export list: it wraps a module id, shows "General" for
 * ModuleId.None or the short localized name otherwise, and tells the owning dialog when its
 * selection actually changes.
 */
using Common.Interfaces.Enums;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Converters;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace SelviTix.Studio.ViewModels.Setup
{
    public class SelectedModuleIdViewModel : PropertyChangeHelper
    {
        #region Members

        private readonly SaveLoadSettingsDialogViewModel m_parent;
        /// <summary>
        /// Rows start out selected, so when no default ids are given every row is exported.
        /// </summary>
        private bool m_isSelected = true;

        #endregion

        #region Constructor

        internal SelectedModuleIdViewModel(SaveLoadSettingsDialogViewModel parent)
        {
            m_parent = parent;
        }

        #endregion

        #region Properties

        public ModuleId ModuleId { get; set; }

        public string Text => ModuleId == ModuleId.None ? Resources.General : EnumLocalizationConverter.Convert(ModuleId, "short");

        public bool IsSelected
        {
            get => m_isSelected;
            set
            {
                // Update is called only when SetProperty reports a change, so setting the same
                // value again does nothing.
                if (SetProperty(value, ref m_isSelected, nameof(IsSelected)))
                    m_parent.Update();
            }
        }

        #endregion
    }
}
