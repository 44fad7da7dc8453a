/*
 * Exposes a native audio producer through the managed media player interface. Drive selection,
 * track list, position and play state are properties that raise PropertyChanged. The constructor
 * turns an IntPtr into the native context and roots two callback delegates with GCHandles so their
 * native function pointers stay callable. Setters normalise their input and notify only on a real
 * change. Notifications are passed to the WPF application dispatcher when raised from another
 * thread.
 */
#pragma warning disable

using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Cores.CoreEx.Players
{
	public partial class CDPlayer : global::Common.Interfaces.Core.Common.IMediaPlayer, IDisposable
	{
		private System.ComponentModel.PropertyChangedEventHandler _PropertyChanged;
		/// <summary>
		/// Finalizer path: Dispose(false) runs only FreeResources and leaves the callback handles
		/// alone.
		/// </summary>
		~CDPlayer() { Dispose(false); GC.KeepAlive(this); }
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			// Each handle is freed only while still allocated, because GCHandle.Free throws
			// InvalidOperationException on a handle that is already freed. After the handles are
			// freed, the callback delegates can be collected, so native code must not call their
			// function pointers from then on.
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
		/// <summary>
		/// KeepAlive keeps the object reachable until Dispose(true) and SuppressFinalize have both
		/// returned, so it cannot be finalized partway through.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);

		}


		public virtual event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			
			// Synchronized locks on this instance, so concurrent add and remove calls cannot lose
			// a handler while the combined delegate is rebuilt; combining with a null field just
			// yields the new handler.
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			add
			{
			_PropertyChanged = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Combine(_PropertyChanged, value);
			global::System.GC.KeepAlive(this);

		}
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
			remove
			{
			// Removing the last handler leaves the field null, which raise_PropertyChanged checks
			// before invoking.
			_PropertyChanged = (System.ComponentModel.PropertyChangedEventHandler)global::System.Delegate.Remove(_PropertyChanged, value);
			global::System.GC.KeepAlive(this);
		}
		}
		[System.Runtime.CompilerServices.SpecialName]
		protected virtual void raise_PropertyChanged(object value0, System.ComponentModel.PropertyChangedEventArgs value1) { if (_PropertyChanged != null) _PropertyChanged(value0, value1); }



		public CDPlayer(System.IntPtr managedType) 
		{
			unsafe 
			{
				// The pointer is taken as the native context with no check for zero.
				CPixContext* context = (CPixContext*)(void*)managedType;
				this.m_context = context;
	
			this.m_tracks = new global::System.Collections.Generic.List<string>();
			m_posChangedDelegate = this.OnProducerTimeCallback;
			// Each delegate is stored in a field and also held by a GCHandle before its function
			// pointer is taken, so native code can call that pointer for as long as the handle
			// lives.
			m_timeCallbackHandle = global::System.Runtime.InteropServices.GCHandle.Alloc(m_posChangedDelegate);
			m_timeCallbackFunctionPointer = global::System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate<Cores.CoreEx.Players.PositionChangedDelegate>(m_posChangedDelegate);
			m_isPlayingChangedDelegate = this.OnProducerIsPlayingCallback;
			m_isPlayingCallbackHandle = global::System.Runtime.InteropServices.GCHandle.Alloc(m_isPlayingChangedDelegate);
			m_isPlayingCallbackFunctionPointer = global::System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate<Cores.CoreEx.Players.IsPlayingChangedDelegate>(m_isPlayingChangedDelegate);
	
	
		}
	}
	}


	#region C# notifiers
	
	public partial class CDPlayer 
		{
		public virtual bool IsTrackProvider { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; } = true;
		public virtual string Name { get; } = "CD-ROM";
		public virtual string TracksId { get => this.m_volumeId; }
		/// <summary>
		/// Path and DriveLetter share m_driveLetter, stored as one upper-case letter plus a colon;
		/// changing it through either property raises both notifications.
		/// </summary>
		public virtual string Path
	{
		get => this.m_driveLetter;
		set
			{
				// A value identical to the stored string is ignored at once; any other value is
				// normalised and then compared again.
				if (value == this.m_driveLetter) { GC.KeepAlive(this); }
				else
				{
					string volumeId;
					if (!System.String.IsNullOrEmpty(value))
					{
					// Only the first character is kept: "d:\music" gives "d", then "d:", then
					// "D:"; if "D:" is already stored, no event is raised.
					volumeId = value.Substring(0, 1);
					volumeId += ':';
					volumeId = volumeId.ToUpperInvariant();
					}
					else
					{
					// A null or empty path stores a one-character string holding '\0', which
					// DriveLetter then reports as '\0'.
					volumeId = System.Char.MinValue.ToString();
					}
					if (volumeId != this.m_driveLetter)
					{
						this.m_driveLetter = volumeId;
				OnPropertyChanged("Path");
				OnPropertyChanged("DriveLetter");
					}
				}
		}
	}
		public char DriveLetter { 
				[return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
				get
				{
				// m_driveLetter starts out null; until Path or DriveLetter is set this gives '\0'.
				char driveLetter = System.String.IsNullOrEmpty(this.m_driveLetter) ? System.Char.MinValue : this.m_driveLetter[0];
				GC.KeepAlive(this);
				return driveLetter;
		}

				[param : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
				set
				{
					String volumeId;
					char driveLetter = value;
					volumeId = driveLetter.ToString();
					volumeId += ':';
					volumeId = volumeId.ToUpperInvariant();
					// Setting 'e' stores "E:"; because of the upper-casing, setting 'E' afterwards
					// compares equal and raises nothing.
					if (volumeId != this.m_driveLetter)
					{
						this.m_driveLetter = volumeId;
				OnPropertyChanged("Path");
				OnPropertyChanged("DriveLetter");
					}
				}
}
		public virtual global::System.Collections.Generic.IList<System.String> Tracks
	{
		// Returns the list object itself, so callers add and remove tracks in m_tracks directly.
		get => this.m_tracks;
		set { }
	}
		public virtual string PlaylistName
	{
		get => this.m_playlistName;
		set
			{
				// Object.Equals counts two nulls as equal and compares strings by value, so
				// setting the same name again raises nothing.
				if (System.Object.Equals(value, this.m_playlistName)) { GC.KeepAlive(this); }
				else
				{
					this.m_playlistName = value;
			OnPropertyChanged("PlaylistName");
			
				}
		}
	}
		public virtual int Index
	{
		get => this.m_index;
	}
		public virtual double Position
	{
		get => this.m_position;
	}
		public virtual bool IsPlaying { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get => this.m_isPlaying; }
		public virtual unsafe double Length {
				get
				{
				double length;
				// The producer is queried only when it exists and reports the open state; in every
				// other case Length is 0.0.
				if (this.m_cdProducer != null && ((CPixAudioProducer*)(this.m_cdProducer))->get_AudioState() == CPixAudioProducer.CPixAudioState.CPIXAUDIOSTATE_OPEN)
				{
				length = this.m_cdProducer->GetTotalTimeInSeconds();
				}
				else
				{
					length = 0.0;
				}
				// Keeps this object from being finalized until the native calls that used its
				// producer pointer have returned.
				GC.KeepAlive(this);
		return length;
	} }
		public virtual bool Repeat { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get => this.m_repeat; }
		public virtual bool SingleTrack
	{
		[return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		get => this.m_singleTrack;
		
		[param : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		set
			{
				// Notifies only when the value actually changes.
				if (this.m_singleTrack != value)
				{
					this.m_singleTrack = value;
			OnPropertyChanged("SingleTrack");
				}
		}
	}
		public virtual bool UpdateProducer
	{
		[return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		get => this.m_updateProducer;
		
		// A plain flag: setting it raises no PropertyChanged.
		[param : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		set { this.m_updateProducer = value; }
	}
		public virtual string FileFilter { get => null; }
		public virtual bool CanLoad { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; } = false;
		public virtual bool CanEject { [return : System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] get; } = true;
		/// <summary>
		/// With a WPF application present and the caller off its dispatcher thread, the event is
		/// queued with BeginInvoke and raised later on that thread. With no application, no
		/// dispatcher, or a caller already on that thread, it is raised at once on the caller's
		/// thread.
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
		/// Target of the queued call; the event args are built on the dispatcher thread from the
		/// passed name.
		/// </summary>
		private void RaisePropertyChanged(String name)
		{
			raise_PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
		}
	}
	#endregion

	#region Unmanaged exports

	partial class CDPlayer
	{
		private unsafe CPixContext* m_context;
		private unsafe CPixAudioFileProducer* m_nullProducer;
		private unsafe CPixCDProducer* m_cdProducer;
		private System.Collections.Generic.IList<System.String> m_tracks;
		/// <summary>
		/// Normalised drive such as "D:", or the '\0' string after an empty Path; null until first
		/// set.
		/// </summary>
		private System.String m_driveLetter;
		private System.String m_volumeId;
		private System.String m_playlistName;
		private System.Boolean m_updateProducer;
		private System.Double m_position;
		private System.Int32 m_index;
		private System.Boolean m_repeat;
		private System.Boolean m_singleTrack;
		private System.Boolean m_isPlaying;
		private System.Boolean m_hasValidProducer;
		private System.Boolean m_usingNullProducer;
		/// <summary>
		/// Each callback uses three fields: the delegate, a GCHandle that keeps it from being
		/// collected, and the native function pointer taken from it.
		/// </summary>
		private PositionChangedDelegate m_posChangedDelegate;
		private System.Runtime.InteropServices.GCHandle m_timeCallbackHandle;
		private System.IntPtr m_timeCallbackFunctionPointer;
		private IsPlayingChangedDelegate m_isPlayingChangedDelegate;
		private System.Runtime.InteropServices.GCHandle m_isPlayingCallbackHandle;
		private System.IntPtr m_isPlayingCallbackFunctionPointer;
		private IsOpenChangedDelegate m_isOpenChanged;
		private System.Runtime.InteropServices.GCHandle m_isOpenCallbackHandle;
		private System.IntPtr m_isOpenCallbackFunctionPointer;
	}

	#endregion
}
