/*
 * Decides which trials are no-sound trials (NSTs). The percentage sets a block length of 100
 * divided by the percent, and one randomly chosen position in each block is an NST. For example,
 * 20% gives blocks of 5 trials, with a random index from 0 to 4. Changes to the percentage or to
 * the enable flag restart the block.
 */
using Modules.VROAModule.ViewModels.Setup;
using System;
using System.ComponentModel;

namespace Modules.VROAModule.ViewModels
{
    public class NSTSequencer
    {
        #region private fields

        private readonly VROASettings m_vroaSettings;
        private readonly Random m_random = new Random();
        private int m_index;
        private int m_nstIndex;
        #endregion

        #region Constructor
        public NSTSequencer(VROASettings vroaSettings)
        {
            m_vroaSettings = vroaSettings;
            m_vroaSettings.PropertyChanged += OnVraSettingsPropertyChanged;
            Reset();
        }
        #endregion

        #region Signaling

        /// <summary>
        /// Telkens bij executie aanroepen om te zien of het een NST betreft
        /// </summary>
        public bool Next()
        {
            // Returns false while NSTs are disabled or set to 0%, which also avoids dividing by
            // zero below.
            if (!m_vroaSettings.EnableNST || m_vroaSettings.NoSoundTrialsPercent == 0)
                return false;

            var nst = m_index == m_nstIndex;
            // After the last index in the block, a new block starts with a fresh random position.
            if (++m_index == 100 / m_vroaSettings.NoSoundTrialsPercent)
                Reset();
            return nst;
        }

        public void Reset()
        {
            m_index = 0;
            if (m_vroaSettings.NoSoundTrialsPercent == 0)
                m_nstIndex = 0;
            else
                m_nstIndex = m_random.Next(0, 100 / m_vroaSettings.NoSoundTrialsPercent);
        }
        
        private void OnVraSettingsPropertyChanged(object sender, PropertyChangedEventArgs agrs)
        {
            switch (agrs.PropertyName)
            {
                case nameof(VROASettings.NoSoundTrialsPercent):
                case nameof(VROASettings.EnableNST):
                    Reset();
                    break;
            }
        }
        #endregion

        
    }
}
