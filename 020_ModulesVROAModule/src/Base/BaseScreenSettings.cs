using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Common.Config;
using Common.Config.Attributes;
using Common.Interfaces.Enums;

namespace Modules.VROAModule.Base
{
    /// <summary>
    /// The screens connected to this computer and the booth side each presents rewards on.
    /// </summary>
    public class BaseScreenSettings : Settings
    {
        private List<ScreenInformation> m_screens = new List<ScreenInformation>();
        private bool m_forceSoftwareRendering;

        [DoNotShow]
        public List<ScreenInformation> Screens
        {
            get => m_screens;
            set => SetProperty(value ?? new List<ScreenInformation>(), ref m_screens);
        }

        [DoNotShow]
        public bool ForceSoftwareRendering
        {
            get => m_forceSoftwareRendering;
            set => SetProperty(value, ref m_forceSoftwareRendering);
        }

        /// <summary>
        /// Brings the list in line with the connected screens: entries of screens gone are dropped,
        /// new screens are added unassigned. Returns whether the list changed.
        /// </summary>
        public bool Refresh()
        {
            var connected = Screen.AllScreens.Select(s => s.DeviceName).ToList();
            var changed = m_screens.RemoveAll(s => !connected.Contains(s.DeviceName)) > 0;
            foreach (var screen in Screen.AllScreens.Where(s => m_screens.All(i => i.DeviceName != s.DeviceName)))
            {
                m_screens.Add(new ScreenInformation(screen));
                changed = true;
            }
            return changed;
        }

        /// <summary>
        /// Gives the screens other than the primary (the operator's) the sides in turn: left, right, centre.
        /// </summary>
        public void AutoAssign()
        {
            var sides = new Queue<ScreenSide>(new[] { ScreenSide.Left, ScreenSide.Right, ScreenSide.Center });
            foreach (var info in m_screens.Where(s => s.Screen != null && !s.Screen.Primary))
            {
                if (sides.Count == 0)
                    break;
                info.ScreenSide = sides.Dequeue();
            }
        }
    }
}
