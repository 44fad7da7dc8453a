using System.Collections.Generic;
using Common.Interfaces.Core.Common;

namespace Tools.Players
{
    /// <summary>
    /// Rest of WavePlayer: one media file producer plays the track at Index (or Path when there
    /// are no tracks); the producer reports time and playing state through the callbacks.
    /// </summary>
    public unsafe partial class WavePlayer
    {
        public virtual string FileFilter
        {
            get
            {
                return "Audio files (*.wav;*.mp3;*.flac)|*.wav;*.mp3;*.flac";
            }
        }

        /// <summary>
        /// A producer is needed and at least one track.
        /// </summary>
        public virtual bool CanPlay
        {
            get
            {
                return m_producer != null && m_files != null && m_files.Count > 0;
            }
        }

        public virtual double Length
        {
            get
            {
                return m_producer != null ? m_producer->Duration : 0;
            }
        }

        public virtual bool Play()
        {
            if (!CanPlay)
                return false;

            m_producer->Play();
            return true;
        }

        public virtual void Stop()
        {
            if (m_producer != null)
                m_producer->Stop();
        }

        IList<string> IMediaPlayer.Tracks
        {
            get
            {
                return m_files;
            }
            set
            {
                m_files = value;
                m_index = 0;
                m_position = 0;
                // The next Producer read opens the first track of the new list.
                m_updateProducer = true;
                OnPropertyChanged("Tracks");
                OnPropertyChanged("Index");
                OnPropertyChanged("Producer");
            }
        }

        int IMediaPlayer.Index
        {
            get
            {
                return m_index;
            }
            set
            {
                if (value != m_index && m_files != null && value >= 0 && value < m_files.Count)
                    ChangeTrack(value);
            }
        }

        double IMediaPlayer.Position
        {
            get
            {
                return m_position;
            }
            set
            {
                if (value < 0)
                    value = 0;
                if (value > Length)
                    value = Length;

                if (m_position != value)
                {
                    m_position = value;
                    if (m_producer != null)
                        m_producer->SetAbsolutePosition(value);
                    OnPropertyChanged("Position");
                }
            }
        }

        bool IMediaPlayer.Repeat
        {
            get
            {
                return m_repeat;
            }
            set
            {
                if (m_repeat != value)
                {
                    m_repeat = value;
                    OnPropertyChanged("Repeat");
                }
            }
        }

        /// <summary>
        /// Opens the current track in the producer, building the producer on first use.
        /// </summary>
        private void CreateProducer()
        {
            if (m_producer == null)
            {
                CPixMediaFileProducer* producer = (CPixMediaFileProducer*)NativeHeap.New(sizeof(CPixMediaFileProducer));
                if (producer == null)
                    return;
                m_producer = producer->Construct(m_timeCallbackFunctionPointer, m_isPlayingCallbackFunctionPointer);
            }

            string file = (m_files != null && m_index >= 0 && m_index < m_files.Count) ? m_files[m_index] : m_path;
            m_audioFileType = string.IsNullOrEmpty(file) ? AudioFileType.eNoFileType : DetectAudioFileType(file);
            m_producer->Open(file, m_audioFileType);
        }

        /// <summary>
        /// Switches to another track; playback goes on in the new track if it was running.
        /// </summary>
        private void ChangeTrack(int index)
        {
            bool wasPlaying = m_isPlaying;
            m_changingTrack = true;
            try
            {
                Stop();
                m_index = index;
                m_position = 0;
                CreateProducer();
                OnPropertyChanged("Index");
                OnPropertyChanged("Length");
                OnPropertyChanged("Position");
                if (wasPlaying)
                    Play();
            }
            finally
            {
                m_changingTrack = false;
            }
        }

        /// <summary>
        /// Target of m_isPlayingChangedDelegate. At the end of a track the list goes on unless
        /// SingleTrack is set; after the last track it starts again only with Repeat.
        /// </summary>
        private void OnProducerIsPlayingCallback(bool isPlaying)
        {
            if (m_changingTrack)
                return;

            m_isPlaying = isPlaying;
            OnPropertyChanged("IsPlaying");

            if (!isPlaying && m_producer != null && m_producer->IsAtEnd && m_files != null && m_files.Count > 0)
            {
                if (!m_singleTrack && m_index + 1 < m_files.Count)
                {
                    m_isPlaying = true;
                    ChangeTrack(m_index + 1);
                }
                else if (m_repeat)
                {
                    m_isPlaying = true;
                    if (m_singleTrack || m_files.Count == 1)
                    {
                        m_producer->SetAbsolutePosition(0);
                        Play();
                    }
                    else
                        ChangeTrack(0);
                }
            }
        }

        private void release_pixie_objects()
        {
            if (m_producer != null)
            {
                CPixMediaFileProducer* producer = m_producer;
                producer->Destruct();
                NativeHeap.Delete(producer, sizeof(CPixMediaFileProducer));
                m_producer = null;
            }
            System.GC.KeepAlive(this);
        }
    }
}
