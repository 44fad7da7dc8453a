/*
 * Carries a reward video's path, its Uri form and a display name; only the name's setter goes
 * through SetProperty, while the two paths are plain auto-properties.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;

namespace Modules.VROAModule.Base
{
    public class RewardVideoDTO : PropertyChangeHelper
    {
        public string RewardVideoPath { get; set; }

        public Uri RewardVideoPathUri { get; set; }

        string m_rewardVideoName;
        public string RewardVideoName
        {
            get => m_rewardVideoName;
            set => SetProperty(value, ref m_rewardVideoName);
        }

    }
}
