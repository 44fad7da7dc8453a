using System.Collections.Generic;

namespace Tools.Players
{
    /// <summary>
    /// Rest of CDPlayer: a CD producer on the drive of Path; while no disc is open the null
    /// producer is handed out, so the audio graph always has a source.
    /// </summary>
    public unsafe partial class CDPlayer
    {
        /// <summary>
        /// Read by the playback control whenever "Producer" changes; rebuilds the CD producer
        /// first when UpdateProducer is set.
        /// </summary>
        public virtual CPixAudioProducer* Producer
        {
            get
            {
                if (m_updateProducer)
                {
                    m_updateProducer = false;
                    CreateProducer();
                }

                if (m_usingNullProducer || !m_hasValidProducer)
                    return (CPixAudioProducer*)m_nullProducer;
                return (CPixAudioProducer*)m_cdProducer;
            }
        }

        public virtual bool CanPlay
        {
            get
            {
                return m_cdProducer != null && m_cdProducer->IsOpen && m_tracks.Count > 0;
            }
        }

        public virtual bool Play()
        {
            if (!CanPlay)
                return false;

            m_cdProducer->Play();
            return true;
        }

        public virtual void Stop()
        {
            if (m_cdProducer != null)
                m_cdProducer->Stop();
        }

        public virtual void Eject()
        {
            Stop();
            if (m_cdProducer != null)
                m_cdProducer->Eject();
        }

        /// <summary>
        /// Replaces the CD producer with one for the current drive.
        /// </summary>
        private void CreateProducer()
        {
            ReleaseCdProducer();
            m_hasValidProducer = false;
            m_usingNullProducer = true;

            if (string.IsNullOrEmpty(m_driveLetter) || m_driveLetter[0] == '\0')
                return;

            CPixCDProducer* producer = (CPixCDProducer*)NativeHeap.New(sizeof(CPixCDProducer));
            if (producer == null)
                return;

            m_cdProducer = producer->Construct(m_driveLetter[0], m_timeCallbackFunctionPointer,
                m_isPlayingCallbackFunctionPointer, m_isOpenCallbackFunctionPointer);
            m_cdProducer->ContinuousRetry = m_repeat;
            m_hasValidProducer = true;
            UpdateDisc(m_cdProducer->IsOpen);
        }

        /// <summary>
        /// Target of m_isOpenChanged: a disc was inserted or removed.
        /// </summary>
        private void OnProducerIsOpenCallback(bool isOpen)
        {
            UpdateDisc(isOpen);
            OnPropertyChanged("Producer");
        }

        /// <summary>
        /// Reads the track list and volume id of an open disc, or clears them.
        /// </summary>
        private void UpdateDisc(bool isOpen)
        {
            m_tracks.Clear();
            m_volumeId = null;
            if (isOpen)
            {
                for (int i = 0; i < m_cdProducer->TrackCount; i++)
                    m_tracks.Add("Track " + (i + 1));
                m_volumeId = m_cdProducer->VolumeId.ToString("X8");
            }
            m_usingNullProducer = !isOpen;
            m_index = 0;
            m_position = 0;

            OnPropertyChanged("Tracks");
            OnPropertyChanged("TracksId");
            OnPropertyChanged("Index");
            OnPropertyChanged("Length");
            OnPropertyChanged("CanPlay");
        }

        private void OnProducerIsPlayingCallback(bool isPlaying)
        {
            if (m_isPlaying != isPlaying)
            {
                m_isPlaying = isPlaying;
                OnPropertyChanged("IsPlaying");
            }
        }

        private void ReleaseCdProducer()
        {
            if (m_cdProducer != null)
            {
                CPixCDProducer* producer = m_cdProducer;
                m_cdProducer = null;
                producer->Destruct();
                NativeHeap.Delete(producer, sizeof(CPixCDProducer));
            }
        }

        private void release_pixie_objects()
        {
            ReleaseCdProducer();
            if (m_nullProducer != null)
            {
                CPixAudioFileProducer* producer = m_nullProducer;
                m_nullProducer = null;
                ((CPixNullAudioFileProducer*)producer)->Destruct();
                NativeHeap.Delete(producer, 64);
            }
            System.GC.KeepAlive(this);
        }
    }
}
