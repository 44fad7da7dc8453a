/*
 * Holds a native audio format, an external managed stream and native producer and wrapper
 * pointers. Cleanup goes through FreeResources from both Dispose and the finalizer, so it runs
 * whether or not Dispose is called.
 */
#pragma warning disable
using System;

namespace Cores.CoreEx
{
	public partial class ExternalAudioStreamWrapper : System.IDisposable
		{
		~ExternalAudioStreamWrapper() { Dispose(false); GC.KeepAlive(this); }
		
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			// Both branches make the same call; the flag only tells which path triggered it.
			if (disposing)
			{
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
			// Suppressing finalization after the disposing pass keeps the finalizer from calling
			// FreeResources a second time.
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);

		}
	}

	#region Unmanaged exports

	partial class ExternalAudioStreamWrapper
	{
		protected unsafe CPixAudioFormat* m_pFormat;
		protected global::Common.Interfaces.Core.Common.IExternalAudioStream m_externalStream;
		protected unsafe CPixExternalStreamProducer* m_producer;
		protected unsafe ExternalAudioStreamWrapperRoot* m_gcWrappper;
		/// <summary>
		/// Hands out the stored native pointer itself, not a copy of the producer.
		/// </summary>
		public unsafe CPixExternalStreamProducer* Producer
		{ get { return m_producer; }}
	}

	#endregion
}

namespace msclr
{
	internal struct _detail_class
	{
		public static string _safe_true = dummy_struct.dummy_string;
		public static string _safe_false = null;

		public struct dummy_struct
		{
			public static readonly string dummy_string = "";
		}
	}
}
