/*
 * Holds one reward video's path, as both a string and a Uri, plus a display name. Only the name
 * goes through SetProperty; both path properties are plain auto-properties.
 */
using Seldavex.MvvmTools.Helpers.Implementations;
using System;

namespace Modules.VROAModule.Common
{
    public class RewardVideoDTO : PropertyChangeHelper
    {
        #region Properties
        private string m_rewardVideoName;

        public string RewardVideoPath { get; set; }

        public Uri RewardVideoPathUri { get; set; }

        public string RewardVideoName
        {
            get
            {
                return m_rewardVideoName;
            }
            set
            {
                SetProperty(value, ref m_rewardVideoName);
            }
        }
        #endregion
    }
}
