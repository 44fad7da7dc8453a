/*
 * Exposes a native media-file producer through the managed media player interface. Play state,
 * position and playlist are properties that raise PropertyChanged. The constructor stores the
 * native context, roots two callback delegates with GCHandles, takes their function pointers and
 * only then builds the producer. The Producer getter rebuilds the producer lazily once
 * UpdateProducer is set, and CanPlay combines the producer's info with the file list. Position
 * updates arrive through OnProducerTimeCallback and are passed to the WPF dispatcher thread when
 * needed.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Cores.CoreEx.Players
{
	public partial class WavePlayer : global::Common.Interfaces.Core.Common.IMediaPlayer, IDisposable
	{
		private System.ComponentModel.PropertyChangedEventHandler _PropertyChanged;
		/// <summary>
		/// Finalizer path: only FreeResources runs; the callback handles are freed only by
		/// Dispose().
		/// </summary>
		~WavePlayer() { Dispose(false); GC.KeepAlive(this); }
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			// Each handle is freed only while still allocated, because freeing an already freed
			// GCHandle throws.
			if (disposing)
			{
				if (m_timeCallbackHandle.IsAllocated) m_timeCallbackHandle.Free();
				if (m_isPlayingCallbackHandle.IsAllocated) m_isPlayingCallbackHandle.Free();
				FreeResources();
			}
			else
			{
				FreeResources();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization after the disposing pass stops FreeResources from running
			// again in the finalizer.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);

		}


		public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			
			// Synchronized locks on this instance, so concurrent subscriptions cannot lose a
			// handler while Combine or Remove rebuilds the delegate.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
			_PropertyChanged = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Combine(_PropertyChanged, value);
			global::System.GC.KeepAlive(this);

		}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
			_PropertyChanged = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Remove(_PropertyChanged, value);
			global::System.GC.KeepAlive(this);
		}
		}
		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_PropertyChanged(object value0, System.ComponentModel.PropertyChangedEventArgs value1) { if (_PropertyChanged != null) _PropertyChanged(value0, value1); }



		public unsafe WavePlayer(CPixContext* context) 
		{
			unsafe 
			{
				this.m_context = context;
				// m_producer is nulled and the flags set before CreateProducer runs last, after
				// both callback function pointers already exist.
				this.m_producer = null;
				this.m_repeat = false;
				this.m_singleTrack = false;
	
			m_posChangedDelegate = this.OnProducerTimeCallback;
			// The GCHandle keeps the delegate alive, so the function pointer taken from it stays
			// callable by native code.
			m_timeCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_posChangedDelegate);
			m_timeCallbackFunctionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate<PositionChangedDelegate>(m_posChangedDelegate);
			m_isPlayingChangedDelegate = this.OnProducerIsPlayingCallback;
			m_isPlayingCallbackHandle = System.Runtime.InteropServices.GCHandle.Alloc(m_isPlayingChangedDelegate);
			m_isPlayingCallbackFunctionPointer = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate<IsPlayingChangedDelegate>(m_isPlayingChangedDelegate);
			this.CreateProducer();
			}
		}

	}


	#region C# notifiers
	
	public partial class WavePlayer 
		{
		public virtual string Name { get; } = "Media Player";
		public virtual bool IsTrackProvider { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; } = false;
		public virtual string TracksId { get; } 
		public virtual string Path
	{
		get => this.m_path;
		// Stored as given, with no normalisation and no notification, unlike the CD player's Path.
		set { this.m_path = value; }
	}
		/// <summary>
		/// Returns m_files itself, which can be null; CanPlay treats null as nothing to play.
		/// </summary>
		public virtual global::System.Collections.Generic.IList<System.String> Tracks { get => this.m_files; }
		public virtual string PlaylistName
	{
		get => this.m_playlistName;
		set
			{
				if (System.Object.Equals(value, this.m_playlistName)) { GC.KeepAlive(this); }
				else
				{
					this.m_playlistName = value;
			OnPropertyChanged("PlaylistName");
			
				}
		}
	}
		public virtual unsafe bool CanPlay
	{
		[return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		get
			{
				bool canPlay = false;
				// GetInfo is called only when a producer exists; a producer whose GetInfo returns
				// true with two files gives true, while an empty or null list gives false.
				if ((this.m_producer != null) && this.m_producer->GetInfo())
				{
					if (this.m_files != null && this.m_files.Count > 0)
					{
						canPlay = true;
					}
				}
				GC.KeepAlive(this);
		return canPlay;
	} }
		public virtual bool IsPlaying { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get => this.m_isPlaying; }
		public virtual int Index
	{
		get => this.m_index;
	}
		public virtual double Position
	{
		get => this.m_position;
	}
		public virtual bool Repeat { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get => this.m_repeat; }
		public virtual bool SingleTrack
	{
		[return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		get => this.m_singleTrack;
		
		[param : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		set
			{
				if (this.m_singleTrack != value)
				{
					this.m_singleTrack = value;
			OnPropertyChanged("SingleTrack");
				}
		}
	}
		public virtual unsafe CPixAudioProducer* Producer
	{
		get
			{
					// The flag is cleared before CreateProducer, so one request causes one
					// rebuild, and later reads skip it until UpdateProducer is set again.
					if (this.m_updateProducer)
					{
						this.m_updateProducer = false;
					this.CreateProducer();
			}
				// Returns the media-file producer cast to CPixAudioProducer*, or null when there
				// is none.
				return (CPixAudioProducer*)this.m_producer;
		}
	}
		public virtual bool UpdateProducer
	{
		[return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		get => this.m_updateProducer;
		
		[param : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		set { this.m_updateProducer = value; }
	}
		public virtual bool CanLoad { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; } = true;
		public virtual bool CanEject { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; } = false;
		/// <summary>
		/// Raised on the WPF dispatcher thread through BeginInvoke when the caller is off it;
		/// otherwise raised synchronously on the calling thread.
		/// </summary>
		private void OnPropertyChanged(String name)
		{
			if (System.Windows.Application.Current != null && System.Windows.Application.Current.Dispatcher != null
				&& !System.Windows.Application.Current.Dispatcher.CheckAccess())
			{
				System.Windows.Application.Current.Dispatcher.BeginInvoke(new System.Action<String>(this.RaisePropertyChanged), name);
			}
			else
			{
				raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Target of the queued dispatcher call; builds the event args on that thread from the
		/// name.
		/// </summary>
		private void RaisePropertyChanged(String name)
		{
			raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}

		/// <summary>
		/// Matches by suffix only, case-sensitively and with no dot required: "a.mp3" gives Mp3,
		/// "A.MP3" gives Undefined, and a null name throws NullReferenceException.
		/// </summary>
		private AudioFileType DetectAudioFileType(String fileName)
		{
			if (fileName.EndsWith("mp3"))
			{
				return AudioFileType.Mp3;
			}
			if (fileName.EndsWith("wav"))
			{
				return AudioFileType.Wave;
			}
			if (fileName.EndsWith("flac"))
			{
				return AudioFileType.Flac;
			}
			return AudioFileType.Undefined;
		}

		/// <summary>
		/// Native callback: the time is stored before notifying, so a handler run later through the
		/// dispatcher reads Position and may already see a newer value.
		/// </summary>
		private void OnProducerTimeCallback(double time)
		{
			this.m_position = time;
			OnPropertyChanged("Position");
		}

		/// <summary>
		/// Does nothing; CanEject reports false for this player.
		/// </summary>
		public virtual void Eject()
		{
		}
	}
	#endregion

	#region Unmanaged exports

	partial class WavePlayer
	{
		/// <summary>
		/// Undefined is 0, the default, so m_audioFileType starts as Undefined until assigned.
		/// </summary>
		public enum AudioFileType
		{
			Undefined = 0,
			Wave = 1,
			Mp3 = 2,
			Flac = 3,
		};
		private unsafe CPixContext* m_context;
		private unsafe CPixMediaFileProducer* m_producer;
		private System.String m_path;
		private System.String m_playlistName;
		private System.Collections.Generic.IList<System.String> m_files;
		private System.Boolean m_updateProducer;
		private System.Double m_position;
		private System.Int32 m_index;
		private System.Boolean m_isPlaying;
		private System.Boolean m_repeat;
		private System.Boolean m_singleTrack;
		private System.Boolean m_changingTrack;
		private AudioFileType m_audioFileType;
		/// <summary>
		/// Each callback uses three fields: the delegate, the GCHandle that roots it, and the
		/// native function pointer taken from it.
		/// </summary>
		private PositionChangedDelegate m_posChangedDelegate;
		private System.Runtime.InteropServices.GCHandle m_timeCallbackHandle;
		private System.IntPtr m_timeCallbackFunctionPointer;
		private IsPlayingChangedDelegate m_isPlayingChangedDelegate;
		private System.Runtime.InteropServices.GCHandle m_isPlayingCallbackHandle;
		private System.IntPtr m_isPlayingCallbackFunctionPointer;
	}

	#endregion
}
