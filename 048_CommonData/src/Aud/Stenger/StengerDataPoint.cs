/*
 * Single Stenger measurement holding a positive flag, a frequency and left and right levels; each
 * setter drops writes while the point is read-only.
 */
using Common.Data.Helpers;
using Newtonsoft.Json;

namespace Common.Data.Aud.Stenger
{
    public class StengerDataPoint: ObservableData
    {
        /// <summary>
        /// New points start as positive, so a curve's GetResult counts them as positive until
        /// IsPositive is set false.
        /// </summary>
        private bool m_isPositive = true;
        public bool IsPositive { get => m_isPositive; set { if (m_isReadOnly) return; SetProperty(value, ref m_isPositive); } }

        private int m_frequency;
        public int Frequency { get => m_frequency; set { if (m_isReadOnly) return; SetProperty(value, ref m_frequency); } }

        private int m_levelLeft;
        public int LevelLeft { get => m_levelLeft; set { if (m_isReadOnly) return; SetProperty(value, ref m_levelLeft); } }

        private int m_levelRight;
        public int LevelRight { get => m_levelRight; set { if (m_isReadOnly) return; SetProperty(value, ref m_levelRight); } }
    }
}
