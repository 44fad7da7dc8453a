/*
 * Plays audio CDs through native producer objects behind the IMediaPlayer interface. The
 * constructor wraps three managed callbacks as native function pointers and pins them with
 * GCHandles. It also builds a null producer in a 64-byte native block and picks the first CD-ROM
 * drive. Index, Position, Repeat and Length forward to the CD producer, but only while it exists
 * and is open. Native position callbacks update the position and track index, wrapping or stopping
 * at the last track. Every property change is raised on the WPF dispatcher thread when called from
 * another thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;
using Common.Interfaces.Core.Common;


namespace Tools.Players
{
    public unsafe partial class CDPlayer : IMediaPlayer, IDisposable
    {
        public CDPlayer()
        {
            m_nullProducer = null;
            m_cdProducer = null;
            m_repeat = false;
            m_singleTrack = false;

            m_tracks = new List<string>();
            // The delegate is kept in a field and held by a normal GCHandle, so the function
            // pointer taken from it stays valid for native callers. The handle is released only in
            // Destruct.
            m_posChangedDelegate = new PositionChangedDelegate(OnProducerTimeCallback);
            m_timeCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_posChangedDelegate);
            m_timeCallbackFunctionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_posChangedDelegate);

            m_isPlayingChangedDelegate = new IsPlayingChangedDelegate(OnProducerIsPlayingCallback);
            m_isPlayingCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_isPlayingChangedDelegate);
            m_isPlayingCallbackFunctionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_isPlayingChangedDelegate);

            m_isOpenChanged = new IsOpenChangedDelegate(OnProducerIsOpenCallback);
            m_isOpenCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_isOpenChanged);
            m_isOpenCallbackFunctionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(m_isOpenChanged);

            // The 64-byte block is constructed in place. If Construct throws, successful stays
            // false and the finally block frees the block. A null allocation leaves m_nullProducer
            // null without raising an error.
            CPixNullAudioFileProducer* producer = (CPixNullAudioFileProducer*)NativeHeap.New(64);
            bool successful = false;

            try
            {
                if (producer != null)
                {
                    m_nullProducer = (CPixAudioFileProducer*)producer->Construct();
                    successful = true;
                }
                else
                {
                    m_nullProducer = null;
                    successful = true;
                }
            }
            finally
            {
                if (!successful)
                    NativeHeap.Delete(producer, 64);
            }
            // The player starts flagged to build a producer and to use the null producer, until a
            // CD producer is in place.
            m_updateProducer = true;

            m_usingNullProducer = true;

            // The first drive reporting DriveType.CDRom wins, and its name is trimmed, for example
            // "D:\" to "D:". With no CD-ROM drive, m_driveLetter stays null.
            DriveInfo[] drives = DriveInfo.GetDrives();
            for (int i = 0; i < drives.Length; i++)
            {
                DriveInfo drive = drives[i];
                if (drive.DriveType == DriveType.CDRom)
                {
                    m_driveLetter = drive.Name.TrimEnd(new char[] { '\\' });
                    break;
                }
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The IsAllocated checks make a repeated call skip Free. The native objects are released
        /// after the handles.
        /// </summary>
        private void Destruct()
        {
            if (m_timeCallbackHandle.IsAllocated) m_timeCallbackHandle.Free();
            if (m_isPlayingCallbackHandle.IsAllocated) m_isPlayingCallbackHandle.Free();
            if (m_isOpenCallbackHandle.IsAllocated) m_isOpenCallbackHandle.Free();
            release_pixie_objects();
        }

        public virtual bool IsTrackProvider
        {
            get 
            {
                return true;
            }
        }

        public virtual string Name
        {
            get
            {
                return "CD-ROM";
            }
        }

        public virtual string TracksId
        {
            get
            {
                return m_volumeId;
            }
        }

        public virtual string Path
        {
            get
            {
                return m_driveLetter;
            }
            // The value is normalised to its first character plus a colon, in upper case. For
            // example, "e:\music" becomes "e", then "e:", then "E:". Null or empty becomes a
            // one-character "\0" string with no colon. Both Path and DriveLetter are raised only
            // when the normalised text differs from the stored one.
            set
            {
                if (value != m_driveLetter)
                {
                    string drive;
                    if (!string.IsNullOrEmpty(value))
                    {
                        drive = value.Substring(0, 1);
                        drive += ':';
                        drive = drive.ToUpper();
                    }
                    else
                        drive = '\0'.ToString();

                    if (drive != m_driveLetter)
                    {
                        m_driveLetter = drive;
                        OnPropertyChanged("Path");
                        OnPropertyChanged("DriveLetter");
                    }
                }
            }
        }

        public char DriveLetter
        {
            get
            {
                // Null or empty storage reads as '\0'. The "\0" string written by the Path setter
                // also reads as '\0'.
                return string.IsNullOrEmpty(m_driveLetter) ? '\0' : m_driveLetter[0];
            }

            // For example, 'd' becomes "D:". The change is raised as both Path and DriveLetter,
            // like the Path setter.
            set
            {
                string drive;
                drive = value.ToString();
                drive += ':';
                drive = drive.ToUpper();

                if (drive != m_driveLetter)
                {
                    m_driveLetter = drive;
                    OnPropertyChanged("Path");
                    OnPropertyChanged("DriveLetter");
                }
            }
        }

        public virtual IList<string> Tracks
        {
            get
            {
                return m_tracks;
            }
            set
            {
                //not needed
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

        public virtual int Index
        {
            get
            {
                return m_index;
            }
            // Unchanged or negative values are ignored, and so is any value while no CD producer
            // is open. It throws only when a producer is open and the value is at or above the
            // track count. An accepted value becomes the producer's preferred track and resets
            // Position to 0 through its setter.
            set
            {
                if (m_index != value && value >= 0)
                {
                    if (m_cdProducer != null && m_cdProducer->IsOpen)
                    {
                        if (value < m_tracks.Count)
                        {
                            m_index = value;
                            m_cdProducer->PreferedTrack = value;
                            Position = 0;

                            OnPropertyChanged("Index");
                            OnPropertyChanged("Length");
                        }
                        else
                            throw new ArgumentOutOfRangeException("CdPLayer: track index out of range");
                    }
                }
            }
        }
        public virtual double Position
        {
            get
            {
                return m_position;
            }
            // Equality is checked before clamping to the range 0 to Length. With Length 180, a
            // value of 200 becomes 180 and a value of -5 becomes 0. Setting 200 while already at
            // 180 still raises Position again. Length is 0 without an open producer, so every
            // value then clamps to 0.
            set
            {
                if (m_position != value)
                {
                    if (value < 0)
                        value = 0;

                    if (value > Length)
                        value = Length;

                    m_position = value;
                    if (m_cdProducer != null && m_cdProducer->IsOpen)
                    {
                        m_cdProducer->SetAbsolutePosition(value);
                    }
                    OnPropertyChanged("Position");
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

        public virtual double Length
        {
            get
            {
                double length;
                // Duration is read only when the producer state equals EState_IsOpen. Otherwise
                // Length is 0, which also caps Position.
                if (m_cdProducer != null && ((CPixAudioProducer*)m_cdProducer)->State == CPixAudioProducer.EState_IsOpen)
                {
                    length = m_cdProducer->Duration;
                }
                else
                {
                    length = 0;
                }
                // Keeps this object from being finalized, and its native producer released, while
                // Duration is being read.
                GC.KeepAlive(this);
                return length;
            }
        }

        public virtual bool Repeat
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

                    // ContinuousRetry is also what OnProducerTimeCallback reads to decide between
                    // wrapping to track 0 and stopping.
                    if (m_cdProducer != null)
                        m_cdProducer->ContinuousRetry = value;

                    OnPropertyChanged("Repeat");
                }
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

        public virtual bool UpdateProducer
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

        public virtual string FileFilter
        {
            get
            {
                return null;
            }
        }

        public virtual bool CanLoad
        {
            get
            {
                return false;
            }
        }

        public virtual bool CanEject
        {
            get
            {
                return true;
            }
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

        private void OnPropertyChanged(string name)
        {
            // From a thread other than the dispatcher's, the event is posted asynchronously with
            // BeginInvoke, so handlers run later on the UI thread. With no Application or
            // dispatcher, or when already on that thread, it is raised inline.
            if (Application.Current != null && Application.Current.Dispatcher != null && !Application.Current.Dispatcher.CheckAccess())
                Application.Current.Dispatcher.BeginInvoke(
                    new Action<string>(RaisePropertyChanged),
                    name);
            else
                raise_PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Called from native code through the pinned function pointer. The time is written to the
        /// field directly, so it is not sent back to the producer as a seek. An in-range track goes
        /// through the Index setter, which does nothing if unchanged. With 10 tracks, a
        /// CurrentTrack of 10 is past the end: the player wraps to 0 when ContinuousRetry is set,
        /// and otherwise stops first.
        /// </summary>
        private void OnProducerTimeCallback(double time)
        {
            m_position = time;
            int track;

            track = m_cdProducer->CurrentTrack;
            if (track < m_tracks.Count)
                Index = track;
            else
            {
                if (m_cdProducer->ContinuousRetry)
                    Index = 0;
                else
                {
                    Stop();
                    Index = 0;
                }
            }
            
            OnPropertyChanged("Position");
        }

        private void RaisePropertyChanged(string name)
        {
            raise_PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        ~CDPlayer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Disposing frees the callback handles and the native objects. The finalizer path releases
        /// only the native objects.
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
        private CPixAudioFileProducer* m_nullProducer;
        /// <summary>
        /// Stays null from the constructor until set. Every shown access checks it for null before
        /// dereferencing.
        /// </summary>
        private CPixCDProducer* m_cdProducer;
        private IList<string> m_tracks;
        private string m_driveLetter;
        private string m_volumeId;
        private string m_playlistName;
        private bool m_updateProducer;
        private double m_position;
        private int m_index;
        private bool m_repeat;
        private bool m_singleTrack;
        private bool m_isPlaying;
        private bool m_hasValidProducer;
        private bool m_usingNullProducer;
        private PositionChangedDelegate m_posChangedDelegate;
        private System.Runtime.InteropServices.GCHandle m_timeCallbackHandle;
        private IntPtr m_timeCallbackFunctionPointer;
        private IsPlayingChangedDelegate m_isPlayingChangedDelegate;
        private System.Runtime.InteropServices.GCHandle m_isPlayingCallbackHandle;
        private IntPtr m_isPlayingCallbackFunctionPointer;
        private IsOpenChangedDelegate m_isOpenChanged;
        private System.Runtime.InteropServices.GCHandle m_isOpenCallbackHandle;
        private IntPtr m_isOpenCallbackFunctionPointer;
    }
}
