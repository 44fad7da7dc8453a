/*
 * Holds the tymp view options: a scale factor, left at its type's default value until set or
 * loaded, and whether the norm is shown, which starts true.
 */
using Common.Config.Attributes;
using Common.Config.Properties;
using Common.Config.TestSettings.Common;

namespace Common.Config.TestSettings.Impedance
{
    public class TympSettings : Settings
    {
        private TympScaleFactor m_scaleFactor;
        private bool m_showNorm = true;

        [Group(nameof(StringTable.View_Group))]
        [Label(nameof(StringTable.ScaleFactor_Desc))]
        [View(ViewType.ComboBox)]
        public TympScaleFactor ScaleFactor
        {
            get { return m_scaleFactor; }
            set { SetProperty(value, ref m_scaleFactor); }
        }

        [Group(nameof(StringTable.View_Group))]
        [Label(nameof(StringTable.ShowNorm_Desc))]
        public bool ShowNorm
        {
            get { return m_showNorm; }
            set { SetProperty(value, ref m_showNorm); }
        }
    }
}
