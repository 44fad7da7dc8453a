/*
 * Abstract base for a device-log component: it turns enable, disable and configuration-query calls
 * into device requests and turns incoming device events into a .NET log-message event. Each public
 * call forwards directly to an abstract Send method that a subclass implements, typically through
 * m_dispatcher. Device events enter through HandleEvent, are null-checked and passed to
 * HandleDeviceEvent, where a subclass is expected to call RaiseDeviceLogMessageReceivedEvent.
 */
using System;
using Peldador.Gen2.Core.EventArgTypes;
using Peldador.Gen2.Core.Interfaces;
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core
{
	/// <summary>
	/// Acts only as an event subscriber of the dispatcher; if registered through
	/// SubscribeToCommand, any incoming command routed to it would throw NotSupportedException from
	/// ExecuteCommand.
	/// </summary>
	internal abstract class DeviceLogManager<TCommandType, TEventType> : IDeviceLogHandler, IDispatcherSubscriber<TCommandType, TEventType>
	{
		#region Protected Attributes

		protected IDispatcher<TCommandType, TEventType> m_dispatcher;

		#endregion


		#region Event Handlers

		public event EventHandler<DeviceLogMessageReceivedEventArgs> DeviceLogMessageReceived;

		#endregion


		#region Constructors

		/// <param name="dispatcher">Dispatcher: IDispatcher</param>
		/// <exception cref="ArgumentNullException">Thrown when any of the parameters is null</exception>
		protected DeviceLogManager(IDispatcher<TCommandType, TEventType> dispatcher)
		{
			if(dispatcher == null)
			{
				throw new ArgumentNullException("dispatcher", "Dispatcher cannot be null");
			}

			m_dispatcher = dispatcher;
		}

		#endregion


		#region Public Methods

		public void EnableDeviceLog(LogLevel logLevel)
		{
			SendEnableDeviceLogRequest(logLevel);
		}

		public void DisableDeviceLog()
		{
			SendDisableDeviceLogRequest();
		}

		public void GetDeviceLogConfiguration(out bool isEnabled, out LogLevel logLevel)
		{
			// Both out values come entirely from the subclass, which must assign them before
			// returning.
			SendGetDeviceLogConfigurationRequest(out isEnabled, out logLevel);
		}

		public CommandResult<TCommandType> ExecuteCommand(CommandRequest<TCommandType> cmd)
		{
			throw new NotSupportedException("Command execution is not supported by the device log manager");
		}

		public void HandleEvent(DeviceEvent<TEventType> deviceEvent)
		{
			if(deviceEvent == null)
			{
				throw new ArgumentNullException("deviceEvent", "DeviceEvent cannot be null");
			}

			HandleDeviceEvent(deviceEvent);
		}

		#endregion


		#region Protected Methods

		protected void RaiseDeviceLogMessageReceivedEvent(LogLevel logLevel, string logMessage)
		{
			// With no handlers attached, the message is silently dropped.
			DeviceLogMessageReceived?.Invoke(this, new DeviceLogMessageReceivedEventArgs(logLevel, logMessage));
		}

		protected abstract void SendEnableDeviceLogRequest(LogLevel logLevel);
		protected abstract void SendDisableDeviceLogRequest();
		protected abstract void SendGetDeviceLogConfigurationRequest(out bool isEnabled, out LogLevel logLevel);
		/// <summary>
		/// Receives only non-null events, because HandleEvent checks for null before calling it.
		/// </summary>
		protected abstract void HandleDeviceEvent(DeviceEvent<TEventType> deviceEvent);

		#endregion
	}
}
