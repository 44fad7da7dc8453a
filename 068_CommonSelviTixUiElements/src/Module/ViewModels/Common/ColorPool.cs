using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Common.SelviTixUiElements.Module.ViewModels.Common
{
    /// <summary>
    /// Hands out curve colours in a fixed order, so curves stored one after another are told
    /// apart; the first <c>reserved</c> colours of the order are left to the caller's own curves.
    /// Reset starts the order again (e.g. once the stored curves are cleared).
    /// </summary>
    public class ColorPool
    {
        private static readonly Color[] s_colors =
        {
            Colors.Black, Colors.Blue, Colors.Green, Colors.DarkOrange, Colors.Purple,
            Colors.Teal, Colors.Brown, Colors.Magenta, Colors.Olive, Colors.SteelBlue
        };

        private readonly int m_reserved;
        private int m_next;
        private readonly Dictionary<DateTime, Color> m_byTime = new Dictionary<DateTime, Color>();

        public ColorPool(int reserved = 0)
        {
            m_reserved = reserved;
            Reset();
        }

        /// <summary>The next colour of the order, starting again after the last.</summary>
        public Color Next()
        {
            var color = s_colors[m_next];
            m_next = m_next + 1 < s_colors.Length ? m_next + 1 : m_reserved % s_colors.Length;
            return color;
        }

        /// <summary>The colour of the curve stored at that time: the next colour the first time it is asked for, the same one after</summary>
        public Color GetColor(DateTime time)
        {
            if (!m_byTime.TryGetValue(time, out var color))
                m_byTime[time] = color = Next();
            return color;
        }

        public void Reset()
        {
            m_next = m_reserved % s_colors.Length;
            m_byTime.Clear();
        }
    }
}
