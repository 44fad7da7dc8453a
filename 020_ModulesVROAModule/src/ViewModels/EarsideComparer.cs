using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Modules.VROAModule.ViewModels
{
    /// <summary>
    /// Orders ear sides as the dual audiogram graphs stand: right then left (left then right when the
    /// graphs are switched), both ears after them.
    /// </summary>
    public class EarsideComparer : IComparer<Earside>
    {
        private readonly bool m_switchDualGraphs;

        public EarsideComparer(bool switchDualGraphs)
        {
            m_switchDualGraphs = switchDualGraphs;
        }

        public int Compare(Earside x, Earside y) => Rank(x).CompareTo(Rank(y));

        private int Rank(Earside earside)
        {
            switch (earside)
            {
                case Earside.Right:
                    return m_switchDualGraphs ? 1 : 0;
                case Earside.Left:
                    return m_switchDualGraphs ? 0 : 1;
                case Earside.Both:
                    return 2;
            }
            return 3;
        }
    }
}
