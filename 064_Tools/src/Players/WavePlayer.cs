/*
 * Plays media files through one native file producer behind the IMediaPlayer interface. The
 * constructor wraps two managed callbacks as native function pointers, pins them with GCHandles,
 * and then calls CreateProducer. Setting UpdateProducer makes the next read of Producer rebuild
 * the producer once. Native position callbacks store the time and raise Position, on the WPF
 * dispatcher thread when they arrive from another thread. Disposing frees the handles and native
 * objects; finalizing frees only the native objects.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Common.Interfaces.Core.Common;
using System.ComponentModel;
using System.Windows.Threading;

namespace Tools.Players
{
    public unsafe partial class WavePlayer : IMediaPlayer, IDisposable
    {
        public WavePlayer()
        {
            m_producer = null;
            m_repeat = false;
            m_singleTrack = false;

            // Each delegate is stored in a field and pinned with a GCHandle, so its function
            // pointer stays valid for native callers. Both pointers exist before CreateProducer
            // runs.
            m_posChangedDelegate = new PositionChangedDelegate(OnProducerTimeCallback);
            m_timeCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_posChangedDelegate);
            m_timeCallbackFunctionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_posChangedDelegate);

            m_isPlayingChangedDelegate = new IsPlayingChangedDelegate(OnProducerIsPlayingCallback);
            m_isPlayingCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_isPlayingChangedDelegate);
            m_isPlayingCallbackFunctionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_isPlayingChangedDelegate);
            
            CreateProducer();
        }

        /// <summary>
        /// The IsAllocated checks make a repeated call skip Free. The native objects are released
        /// after the handles.
        /// </summary>
        private void Destruct()
        {
            if (m_timeCallbackHandle.IsAllocated) m_timeCallbackHandle.Free();
            if (m_isPlayingCallbackHandle.IsAllocated) m_isPlayingCallbackHandle.Free();
            release_pixie_objects();
        }

        public virtual string Name
        {
            get
            {
                return "Media Player";
            }
        }

        public virtual bool IsTrackProvider
        {
            get 
            {
                return false;
            }
        }

        public virtual string TracksId
        {
            get
            {
                return null;
            }
        }

        public virtual string Path
        {
            get
            {
                return m_path;
            }
            set
            {
                // Stores the value without raising PropertyChanged and without touching the
                // producer.
                m_path = value; 
            }
        }

        public virtual IList<string> Tracks
        {
            get
            {
                return m_files;
            }
        }

        public virtual string PlaylistName
        {
            get
            {
                return m_playlistName;
            }
            set
            {
                if (!object.Equals(value, m_playlistName))
                {
                    m_playlistName = value;
                    OnPropertyChanged("PlaylistName");
                }
            }
        }

        public virtual bool IsPlaying
        {
            get
            {
                return m_isPlaying;
            }
        }

        public virtual int Index
        {
            get
            {
                return m_index;
            }
        }

        public virtual double Position
        {
            get
            {
                return m_position;
            }
        }

        public virtual bool Repeat
        {
            get
            {
                return m_repeat;
            }
        }

        public virtual bool SingleTrack
        {
            get
            {
                return m_singleTrack;
            }
            set
            {
                if (m_singleTrack != value)
                {
                    m_singleTrack = value;

                    OnPropertyChanged("SingleTrack");
                }
            }
        }

        public virtual CPixAudioProducer* Producer
        {
            get
            {
                // The flag is cleared before CreateProducer is called, so each set causes one
                // rebuild. If CreateProducer throws, the flag is already false and the next read
                // does not retry.
                if (m_updateProducer)
                {
                    m_updateProducer = false;
                    CreateProducer();
                }

                return (CPixAudioProducer*)m_producer;
            }
        }

        public virtual bool CanLoad
        {
            get
            {
                return true;
            }
        }

        public virtual bool CanEject
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing, matching CanEject returning false.
        /// </summary>
        public virtual void Eject()
        {
        }

        /// <summary>
        /// Synchronized accessors lock on this instance while the handler list changes.
        /// </summary>
        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                m_PropertyChanged += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                m_PropertyChanged -= value;
            }
        }

        protected virtual void raise_PropertyChanged(Object sender, PropertyChangedEventArgs e) 
        {
            PropertyChangedEventHandler PropertyChanged = m_PropertyChanged;
            if (PropertyChanged != null)
                PropertyChanged(sender, e);
        }

        public bool UpdateProducer
        {
            get
            {
                return m_updateProducer;
            }
            set
            {
                m_updateProducer = value;
            }
        }

        private void OnPropertyChanged(string name)
        {
            // Off the dispatcher thread, the event is posted with BeginInvoke and raised later on
            // the UI thread. Otherwise, including when no Application exists, it is raised inline.
            if (Application.Current != null && Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
                Application.Current.Dispatcher.BeginInvoke(
                    new Action<string>(RaisePropertyChanged),
                    name);
            else
                raise_PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private AudioFileType DetectAudioFileType(string fileName)
        {
            // The suffix is matched with culture-sensitive, case-sensitive EndsWith and no dot. So
            // "song.flac" gives eFlacFile, "SONG.MP3" gives eNoFileType, and any name ending in
            // "wav", such as "x.cwav", gives eWaveFile.
            if (fileName.EndsWith("mp3"))
                return AudioFileType.eMp3File;
            else if (fileName.EndsWith("wav"))
                return AudioFileType.eWaveFile;
            else if (fileName.EndsWith("flac"))
                return AudioFileType.eFlacFile;
            else
                return AudioFileType.eNoFileType;
        }

        /// <summary>
        /// Called from native code through the pinned pointer. It updates only the position, with
        /// no track wrapping.
        /// </summary>
        private void OnProducerTimeCallback(double time)
        {
            m_position = time;
            OnPropertyChanged("Position");
        }

        private void RaisePropertyChanged(string name)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        ~WavePlayer()
        {
            Dispose(false);
        }

        /// <summary>
        /// The finalizer path skips freeing the GCHandles and releases only the native objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Destruct();
            else
                release_pixie_objects();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private PropertyChangedEventHandler m_PropertyChanged;
        private CPixMediaFileProducer* m_producer;
        private string m_path;
        private string m_playlistName;
        private IList<string> m_files;
        private bool m_updateProducer;
        private double m_position;
        private int m_index;
        private bool m_isPlaying;
        private bool m_repeat;
        private bool m_singleTrack;
        private bool m_changingTrack;
        private AudioFileType m_audioFileType;
        private PositionChangedDelegate m_posChangedDelegate;
        private System.Runtime.InteropServices.GCHandle m_timeCallbackHandle;
        private IntPtr m_timeCallbackFunctionPointer;
        private IsPlayingChangedDelegate m_isPlayingChangedDelegate;
        private System.Runtime.InteropServices.GCHandle m_isPlayingCallbackHandle;
        private IntPtr m_isPlayingCallbackFunctionPointer;
    }
}
