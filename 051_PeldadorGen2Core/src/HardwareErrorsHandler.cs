/*
 * Abstract base for a component that listens for device events carrying hardware errors and
 * republishes them as a typed .NET event. The dispatcher delivers events to HandleEvent, which
 * rejects null and hands the event to the subclass's ParseDeviceEvent. That method decides whether
 * the event represents an error and, if so, calls RaiseHardwareErrorOccurred with the parsed
 * error.
 */
using System;
using Peldador.Gen2.Core.EventArgTypes;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core
{
	/// <summary>
	/// Subscribes for events only; any command routed here makes ExecuteCommand throw
	/// NotSupportedException.
	/// </summary>
	internal abstract class HardwareErrorsHandler<TCommandType, TEventType, TErrorTypeFromDevice> : IHardwareErrorsHandler<TErrorTypeFromDevice>, IDispatcherSubscriber<TCommandType, TEventType>
	{
		#region Protected Attributes

		/// <summary>
		/// Kept for subclasses, which use it to subscribe to the error events they parse.
		/// </summary>
		protected IDispatcher<TCommandType, TEventType> m_dispatcher;

		#endregion


		#region Event Handlers

		public event EventHandler<HardwareErrorEventArgs<TErrorTypeFromDevice>> HardwareErrorOccurred;

		#endregion


		#region Constructors

		/// <param name="dispatcher">Dispatcher</param>
		/// <exception cref="ArgumentNullException">Thrown if any of the parameters is null</exception>
		protected HardwareErrorsHandler(IDispatcher<TCommandType, TEventType> dispatcher)
		{
			if(dispatcher == null)
			{
				throw new ArgumentNullException("dispatcher", "Dispatcher cannot be null");
			}

			m_dispatcher = dispatcher;
		}

		#endregion


		#region IDispatcherSubscriber

		/// <exception cref="ArgumentNullException">deviceEvent is null</exception>
		public void HandleEvent(DeviceEvent<TEventType> deviceEvent)
		{
			if(deviceEvent == null)
			{
				throw new ArgumentNullException("deviceEvent", "DeviceEvent cannot be null");
			}

			// Whatever ParseDeviceEvent throws propagates to the caller; under
			// Dispatcher.NotifyEvent, a ProtocolException stops delivery to later subscribers.
			ParseDeviceEvent(deviceEvent);
		}

		public CommandResult<TCommandType> ExecuteCommand(CommandRequest<TCommandType> cmd)
		{
			throw new NotSupportedException("Command execution is not supported by the hardware errors handler");
		}
		#endregion


		#region Protected Methods

		protected void RaiseHardwareErrorOccurred(HardwareErrorEventArgs<TErrorTypeFromDevice> eventArgs)
		{
			// With no handlers attached, the error is dropped without notice.
			if(HardwareErrorOccurred != null)
			{
				HardwareErrorOccurred(this, eventArgs);
			}
		}


		protected abstract void ParseDeviceEvent(DeviceEvent<TEventType> deviceEvent);

		#endregion
	}
}
