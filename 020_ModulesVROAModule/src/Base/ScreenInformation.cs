using System.Linq;
using System.Windows.Forms;
using Common.Interfaces.Enums;
using Newtonsoft.Json;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// A presentation screen and the side of the booth it stands on. Screens of the setup are known by
    /// their device name; an entry made from a side alone (a reward button, a remote screen) has none.
    /// </summary>
    public class ScreenInformation : PropertyChangeHelper
    {
        private ScreenSide m_screenSide;

        public ScreenInformation()
        {
        }

        public ScreenInformation(ScreenSide screenSide)
        {
            m_screenSide = screenSide;
        }

        public ScreenInformation(Screen screen)
        {
            DeviceName = screen.DeviceName;
        }

        public string DeviceName { get; set; }

        public ScreenSide ScreenSide
        {
            get => m_screenSide;
            set => SetProperty(value, ref m_screenSide);
        }

        /// <summary>The connected screen of that device name, null when it is not connected.</summary>
        [JsonIgnore]
        public Screen Screen => Screen.AllScreens.FirstOrDefault(s => s.DeviceName == DeviceName);

        public bool IsAssigned() => ScreenSide.IsAssigned();

        public override string ToString() => $"{DeviceName}: {ScreenSide}";
    }
}
