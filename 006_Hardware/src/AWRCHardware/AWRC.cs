/*
 * Drives one AWRC audio device, covering its audiometer, REM and HIT products, by keeping the
 * wanted output state as masks and dictionaries on the object. Routing, muting, filter and
 * Bluetooth calls change those masks in memory, and the native writes happen elsewhere
 * (UpdateEnvelopes, UpdateBtSwitches). Calls that change shared state lock on the instance.
 * Routing and clearing split an output that covers both sides into separate Left and Right calls.
 * Each mask is paired with a "prev" copy of the last value.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Threading;

using Common.Interfaces;
using Common.Interfaces.Core;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Hardware;

using Hardware.CommonHardware;

namespace Hardware.AWRCHardware
{
	public partial class AWRC : AvantHardwareDevice, IAudHardwareDevice, IRemHardwareDevice
	{
		/// <summary>
		/// One mixer line per output pin; lines with a signal supply bits to CalcEnvelopeMask, and
		/// routing and input muting go through them.
		/// </summary>
		internal Dictionary<OutputPinType, MixerLine> m_mixerLines;

		internal Dictionary<OutputPinType, bool> m_useExtraGain;

		/// <summary>
		/// Requested levels by pin, stored by SetLevel and not written to the device there.
		/// </summary>
		internal Dictionary<OutputPinType, double> m_levels;

		/// <summary>
		/// Pins whose stored level is pending; SetLevel adds each pin at most once.
		/// </summary>
		internal List<OutputPinType> m_levelsThatNeedUpdate;

		internal Dictionary<OutputPinType, int> m_impedance;

		internal LedColors m_ledColor;

		/// <summary>
		/// Filter bits set by SetHighPassFilter: 2 and 0x40 for the left side, 8 and 0x80 for the
		/// right.
		/// </summary>
		internal int m_acSwitches;

		internal int m_prevAcSwitches;

		/// <summary>
		/// Holds one GetAcOutSwitchBit bit per pin, set when a routing value falls below
		/// MUTE_DAMPING.
		/// </summary>
		internal int m_acOutSwitches;

		internal int m_prevAcOutSwitches;

		internal int m_acOutAttnSwitches;

		internal int m_prevAcOutAttnSwitches;

		internal int m_acOutputSuspended;

		/// <summary>
		/// Holds one GetRoutingBit bit per pin, set while that pin's mixer line is routed to any
		/// input.
		/// </summary>
		internal int m_routings;

		internal int m_prevRoutings;

		internal double m_prevMicGain;

		/// <summary>
		/// Bluetooth bits: SetRoutingValue only adds 1 or 4, and ShutdownBT clears them all at
		/// once.
		/// </summary>
		internal int m_btSwitches;

		internal int m_prevBtSwitches;

		internal short[] m_probeStatus;

		/// <summary>
		/// Envelope bits of enabled outputs; a set bit means the output is not muted.
		/// </summary>
		internal int m_envelopes;

		internal int m_setEnvelopes;

		internal int m_prevEnvelopes;

		internal int m_prevBcDacValue;

		internal DateTime m_lastPowerUpdate;

		/// <summary>
		/// Power readings refreshed by UpdatePower; index 0 feeds IsFFPowered and index 2 feeds
		/// IsUSB3Powered.
		/// </summary>
		internal double[] m_power;

		internal IHitCalibration m_hitCalibration;

		internal IHardwarePowerMonitor m_hardwarePowerMonitor;

		internal AWRCSoundMonitor m_monitor;

		internal IProbeMonitor m_probeMonitor;

		internal IAudiometer m_audiomter;

		internal IList<OutputType> m_supportedOutputs;

		internal IOutputControl m_outputControl;

		internal bool m_useProbeLeds;

		internal int m_firmwareVersion;

		internal GainPoint[] m_referenceCaibrationCurve;

		/// <summary>
		/// ORs together the envelope bit of every mixer line that carries an actual signal, and
		/// returns 0 when no line does.
		/// </summary>
		internal int CalcEnvelopeMask()
		{
			int mask = 0;
			foreach (MixerLine line in this.m_mixerLines.Values)
			{
				if (line.HaveActualSignal)
				{
					mask |= NativeMethods.GetEnvelopeBit(line.OutputType);
				}
			}
			// Keeps this object reachable until the loop over native bit lookups has finished.
			GC.KeepAlive(this);
			return mask;
		}

		public override double GetMaxLevel(OutputType outputType)
		{
			return this.GetMaxLevel(this.GetOutputPin(outputType));
		}

		/// <summary>
		/// Bits 0x20000000 and 0x40000000 are masked off before matching, so a side-flagged pin
		/// maps like its base value. For example, 0x20000004 becomes 4 and returns 133.4. Values
		/// that are not listed fall back to 131.0.
		/// </summary>
		internal double GetMaxLevel(OutputPinType outputType)
		{
			switch ((((int) outputType) & unchecked((int) 0x9fffffff)))
			{
				case 1:
				case 2:
					// Pins 1 and 2 get the higher limit only when the USB3 power check succeeds.
					if (!this.IsUSB3Powered)
					{
						return 131.0;
					}
					return 134.3;

				case 4:
					return 133.4;

				case 8:
					return 131.0;

				case 0x10:
					return 130.0;

				case 0x20:
					return 100.0;
			}
			return 131.0;
		}

		internal void SetDampingAmp(OutputPinType outputType, double level)
		{
			this.SetDampingAmp(outputType, level, level);
		}

		/// <summary>
		/// Builds one line per ready side, with index 0 as Left and 1 as Right. A ready side with
		/// serial X and 80% charge gives "Left Probe:  s/n: X Charge: 80%\n". Returns null when
		/// there is no state monitor or no side is ready.
		/// </summary>
		internal string GetProbeText()
		{
			string text = null;
			if (m_remProbeStateMonitor != null)
			{
				for (int i = 0; i < 2; i++)
				{
					if (m_remProbeStateMonitor.IsReady((Earside)i))
					{
						string charge;
						string serial = m_remProbeStateMonitor.GetSerial((Earside)i);
						int? batteryCharge = m_remProbeStateMonitor.GetBatteryCharge((Earside)i);
						if (batteryCharge.HasValue)
						{
							charge = $" Charge: {batteryCharge.Value}%";
						}
						else
						{
							charge = string.Empty;
						}
						string serialText = string.IsNullOrEmpty(serial) ? string.Empty : $" s/n: {serial}";
						text = text + $"{((i == 0) ? "Left" : "Right")} Probe: {serialText}{charge}\n";
					}
				}
			}
			return text;
		}

        /// <summary>
        /// True only if UpdatePower succeeds and reading 0 is above 1.0.
        /// </summary>
        protected bool IsFFPowered
		{
			[return: MarshalAs(UnmanagedType.U1)]
            get
			{
                int res = 0;
                if (UpdatePower( null ) && m_power[0] > 1.0)
                {
                    res = 1;
                }
                return res == 1;
			}
		}

		/// <summary>
		/// True only if UpdatePower succeeds and reading 2 is below 1.0.
		/// </summary>
		protected bool IsUSB3Powered
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
                int res = 0;
                if (UpdatePower( null ) && this.m_power[2] < 1.0)
                {
                    res = 1;
                }
                return res == 1;
			}
		}

        /// <summary>
        /// Playback outputs, with or without a side flag, all use the talk-mic pin; every other
        /// output uses the base mapping.
        /// </summary>
        protected override OutputPinType GetOutputPin (OutputType outputType)
        {
            switch ( outputType )
            {
                case OutputType.Playback:
                case OutputType.Playback | OutputType.Left:
                case OutputType.Playback | OutputType.Right:
                    return OutputPinType.TalkMic;
            }
            return base.GetOutputPin(outputType);
        }

        public AWRC(IHardware hardware) : base(hardware, ProductType.AUD, ProductType.REM, ProductType.HIT)
		{
			this.m_probeStatus = new short[2];
			this.m_useProbeLeds = true;
			// Stays false if any step below throws, so the finally block disposes the base and no
			// half-built device is left behind.
			bool isWritten = false;
			try
			{
				this.m_presetFeatures = 2;
				this.m_monitor = new AWRCSoundMonitor(this);
				this.m_useExtraGain = new Dictionary<OutputPinType, bool>();
				this.m_mixerLines = new Dictionary<OutputPinType, MixerLine>();
				this.m_levelsThatNeedUpdate = new List<OutputPinType>();
				this.m_impedance = new Dictionary<OutputPinType, int>();
				this.m_levels = new Dictionary<OutputPinType, double>();
				this.m_setEnvelopes = 0;
				this.m_envelopes = 0;
				this.m_prevEnvelopes = 0x3fff;
				this.m_acSwitches = 0;
				// The previous values start at -1 while the current ones start at 0, so the two
				// differ from the start.
				this.m_prevAcSwitches = -1;
				this.m_acOutSwitches = 0;
				this.m_prevAcOutSwitches = -1;
				this.m_acOutAttnSwitches = 0x30;
				this.m_prevAcOutAttnSwitches = -1;
				this.m_acOutputSuspended = 0;
				this.m_prevRoutings = 0;
				this.m_routings = 0;
				this.m_prevMicGain = 0.0;
				this.m_prevBtSwitches = 0;
				this.m_btSwitches = 0;
				List<OutputType> list = new List<OutputType>();
				this.m_supportedOutputs = list;
				list.Add(OutputType.Mic);
				this.m_supportedOutputs.Add(OutputType.REM);
				this.m_supportedOutputs.Add(OutputType.Playback);
				this.m_supportedOutputs.Add(OutputType.MicTransmit);
				this.m_supportedOutputs.Add(OutputType.MicPlayback);
				isWritten = true;
			}
			finally
			{
				if (!isWritten)
				{
					base.Dispose(true);
				}
			}
		}

		private void Finalise()
		{
			this.CloseEx(true);
		}

		private void Destroy()
		{
			this.Finalise();
		}

		/// <summary>
		/// With disposing true, the return inside try still runs the finally block, so
		/// base.Dispose(true) follows CloseEx(true). With disposing false, Finalise runs and then
		/// base.Dispose(false).
		/// </summary>
		protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					this.Destroy();
					return;
				}
				finally
				{
					base.Dispose(true);
				}
			}

			try
			{
				this.Finalise();
			}
			finally
			{
				base.Dispose(false);
			}
		}

		public override void Close()
		{
			this.CloseEx(false);
		}

		/// <summary>
		/// Only records the level and queues the pin while the device is open; calls on a closed
		/// device are dropped.
		/// </summary>
		public override void SetLevel(OutputType outputType, double level)
		{
			if (this.IsOpen)
			{
				OutputPinType outputPin;
				lock (this)
				{
					outputPin = this.GetOutputPin(outputType);

					m_levels[outputPin] = level;
					if (!m_levelsThatNeedUpdate.Contains(outputPin))
					{
						m_levelsThatNeedUpdate.Add(outputPin);
					}
				}
			}
		}

		/// <summary>
		/// Updates the line's damping for one input, then recomputes that pin's routing bit from
		/// IsRoutedToAny. The pin's ac-out switch bit is set when value is below MUTE_DAMPING and
		/// cleared otherwise. Routing Out1/Out2 or In1/In2 to a routed line adds Bluetooth bit 1 or
		/// 4 and cancels any pending Bluetooth close timer.
		/// </summary>
		public override void SetRoutingValue(OutputType outputType, InputType inputType, double value)
		{
			if (outputType.IsLikeBoth())
			{
				outputType = outputType.Output();
				this.SetRoutingValue(outputType | OutputType.Left, inputType, value);
				this.SetRoutingValue(outputType | OutputType.Right, inputType, value);
			}
			else
			{
				bool mute = value < BaseHardwareDevice.MUTE_DAMPING;
				OutputPinType outputPin = this.GetOutputPin(outputType);
				MixerLine mixerLine = this.GetMixerLine(outputPin);
				if (mixerLine != null)
				{
					mixerLine.SetExternalDamping(this.GetInputPin(inputType), value);
					if (mixerLine.IsRoutedToAny)
					{
						this.m_routings = this.m_routings | NativeMethods.GetRoutingBit(outputPin);
					}
					else
					{
						int routingMask = ~NativeMethods.GetRoutingBit(outputPin);
						this.m_routings = this.m_routings & routingMask;
					}
					if (mute)
					{
						this.m_acOutSwitches = this.m_acOutSwitches | NativeMethods.GetAcOutSwitchBit(outputPin);
					}
					else
					{
						int switchMask = ~NativeMethods.GetAcOutSwitchBit(outputPin);
						this.m_acOutSwitches = this.m_acOutSwitches & switchMask;
					}
					int btSwitches = 0;
					if (inputType == InputType.Out1 || inputType == InputType.Out2)
					{
						btSwitches = mixerLine.IsRoutedToAny ? 1 : 0;
					}
					if (inputType == InputType.In1 || inputType == InputType.In2)
					{
						if (mixerLine.IsRoutedToAny)
						{
							btSwitches |= 4;
						}
						else
						{
							btSwitches &= -5;
						}
					}
					// m_btSwitches is only ORed here, so unrouting never clears Bluetooth bits;
					// ShutdownBT does.
					if (btSwitches != 0)
					{
						this.StopBTCloseTimer();
						this.m_btSwitches = this.m_btSwitches | btSwitches;
					}
					GC.KeepAlive(this);
				}
			}
		}

		/// <summary>
		/// Mutes all external dampings on the line and clears its routing and ac-out switch bits,
		/// which undoes what SetRoutingValue set for that pin.
		/// </summary>
		public override void ClearRoutingValues(OutputType outputType)
		{
			if (outputType.IsLikeBoth())
			{
				outputType = outputType.Output();
				this.ClearRoutingValues(outputType | OutputType.Left);
				this.ClearRoutingValues(outputType | OutputType.Right);
			}
			else
			{
				OutputPinType outputPin = this.GetOutputPin(outputType);
				MixerLine mixerLine = this.GetMixerLine(outputPin);
				if (mixerLine != null)
				{
					mixerLine.MuteExternalDampings();
					int routingMask = ~NativeMethods.GetRoutingBit(outputPin);
					this.m_routings = this.m_routings & routingMask;
					int switchMask = ~NativeMethods.GetAcOutSwitchBit(outputPin);
					this.m_acOutSwitches = this.m_acOutSwitches & switchMask;
					GC.KeepAlive(this);
				}
			}
		}

		public override void SetProbeLed(Earside side, LedColors ledColor)
		{
		}

		public override bool UseProbeLeds
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.m_useProbeLeds;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this.m_useProbeLeds = value;
			}
		}

		/// <summary>
		/// IsOpen is checked again inside the lock because the device may close between the first
		/// check and taking the lock. Muting clears envelope bits and unmuting sets them. A null
		/// list sets all envelopes on or all off. UpdateEnvelopes runs, and true is returned, only
		/// when the mask actually changed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool MuteOutputs(IList<OutputType> outputTypes, [MarshalAs(UnmanagedType.U1)] bool mute, [MarshalAs(UnmanagedType.U1)] bool wait)
		{
			if (!this.IsOpen)
			{
				return false;
			}
			lock (this)
			{
				if (!this.IsOpen)
				{
					return false;
				}
				bool changed = false;
				int previousEnvelopes = this.m_envelopes;
				if (outputTypes != null)
				{
					foreach (OutputType item in outputTypes)
					{
						OutputType type = item;
						if (type.IsLikeBoth())
						{
							type = type.Output();
							if (mute)
							{
								int envelopes = this.m_envelopes & ~NativeMethods.GetEnvelopeBit(this.GetOutputPin(type | OutputType.Left));
								this.m_envelopes = envelopes & ~NativeMethods.GetEnvelopeBit(this.GetOutputPin(type | OutputType.Right));
							}
							else
							{
								int envelopes = this.m_envelopes | NativeMethods.GetEnvelopeBit(this.GetOutputPin(type | OutputType.Left));
								this.m_envelopes = envelopes | NativeMethods.GetEnvelopeBit(this.GetOutputPin(type | OutputType.Right));
							}
						}
						else if (mute)
						{
							int envelopes = this.m_envelopes & ~NativeMethods.GetEnvelopeBit(this.GetOutputPin(type));
							this.m_envelopes = envelopes;
						}
						else
						{
							int envelopes = this.m_envelopes | NativeMethods.GetEnvelopeBit(this.GetOutputPin(type));
							this.m_envelopes = envelopes;
						}
					}
				}
				else
				{
					this.m_envelopes = (ushort)(mute ? Envelopes.None : Envelopes.All);
				}
				changed = previousEnvelopes != this.m_envelopes;
				if (changed)
				{
					this.UpdateEnvelopes(wait);
				}
				GC.KeepAlive(this);
				return changed;
			}
		}

		/// <summary>
		/// Each side flag is handled separately with the other side removed, so an output with both
		/// flags mutes the input on both lines. Returns true if either line reports a change.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool MuteInput(OutputType outputType, InputType inputType, [MarshalAs(UnmanagedType.U1)] bool mute)
		{
			InputPinType inputPin = this.GetInputPin(inputType);
			bool muted = false;
			if ((outputType & OutputType.Left) != OutputType.None)
			{
				if (this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.Right)).MuteInput(inputPin, mute))
				{
					muted = true;
				}
			}
			if ((outputType & OutputType.Right) != OutputType.None)
			{
				if (this.GetMixerLine(this.GetOutputPin(outputType & ~OutputType.Left)).MuteInput(inputPin, mute))
				{
					muted = true;
				}
			}
			return muted;
		}

		/// <summary>
		/// Only the reference-mic inputs have a range (0 to 30). For other inputs min and max are
		/// left unchanged and false is returned.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool GetInputGainRange(InputType inputType, ref double min, ref double max)
		{
			switch (inputType)
			{
				case InputType.RefMic:
				case InputType.RefMicRemoteo:
					min = 0.0;
					max = 30.0;
					return true;
			}
			return false;
		}

		public sealed override IList<OutputType> Outputs
		{
			get
			{
				return this.m_supportedOutputs;
			}
		}

		/// <summary>
		/// Only Mic or REM outputs are accepted. 0x1770 is 6000 and 0x1f40 is 8000, so 7000 sets
		/// the filter bit and clears the high bit for each flagged side. The negative masks clear
		/// single bits; for example, -65 is ~0x40. The return value says whether the basic filter
		/// is on.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public override bool SetHighPassFilter(OutputType outputType, int frequency)
		{
			if ((outputType & (OutputType.Mic | OutputType.REM)) == OutputType.None)
			{
				return false;
			}
			bool useFilter = false;
			bool useHighFilter = false;
			useFilter = frequency >= 0x1770;
			useHighFilter = frequency >= 0x1f40;
			if ((outputType & OutputType.Left) != OutputType.None)
			{
				if (useHighFilter)
				{
					this.m_acSwitches |= 0x40;
				}
				else
				{
					this.m_acSwitches &= -65;
				}
				if (useFilter)
				{
					this.m_acSwitches |= 2;
				}
				else
				{
					this.m_acSwitches &= -3;
				}
			}
			if ((outputType & OutputType.Right) != OutputType.None)
			{
				if (useHighFilter)
				{
					this.m_acSwitches |= 0x80;
				}
				else
				{
					this.m_acSwitches &= -129;
				}
				if (useFilter)
				{
					this.m_acSwitches |= 8;
				}
				else
				{
					this.m_acSwitches &= -9;
				}
			}
			return useFilter;
		}

		public override int TalkMicrophoneNumber
		{
			get
			{
				return 1;
			}
		}

		public override int RemMicrophoneNumber
		{
			get
			{
				return 2;
			}
		}

		public virtual IList<double> ProbeGains
		{
			get
			{
				return null;
			}
		}

		public virtual IList<double> ReferenceGains
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The pin is normalized with Output() so both side variants share one entry; a null
		/// impedance removes that entry.
		/// </summary>
		public override void SetImpedance(OutputType outputType, int? impedance)
		{
			lock (this)
			{
				OutputPinType outputPin = this.GetOutputPin(outputType).Output();
				if (impedance != null)
				{
					int value = impedance.Value;
					this.m_impedance[outputPin] = value;
				}
				else
				{
					this.m_impedance.Remove(outputPin);
				}
			}
		}

		protected override ProductInfo CreateProductInfo()
		{
			return new AWRCProductInfo( this, this.m_hardware.Id, this.m_productTypes, this.m_presetFeatures );
		}

		/// <summary>
		/// Does nothing when no Bluetooth bits are set or the device cannot be opened. Otherwise it
		/// clears all bits and writes them while the helper keeps the device open.
		/// </summary>
		public void ShutdownBT()
		{
			lock (this)
			{
				if ( this.m_btSwitches == 0 )
				{
					return;
				}
				using ( OpenDeviceHelper device = new OpenDeviceHelper(this) )
				{
					if ( !device.IsOpen )
					{
						return;
					}
					this.m_btSwitches = 0;
					this.UpdateBtSwitches();
				}
			}
		}

		/// <summary>
		/// Returns false if no timer is pending. Otherwise it stops the timer and drops the
		/// reference so later calls see none.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool StopBTCloseTimer()
		{
			lock (this)
			{
				DispatcherTimer btCloseTimer = this.m_btCloseTimer;
				if ( btCloseTimer == null)
				{
					return false;
				}
				btCloseTimer.Stop();
				this.m_btCloseTimer = null;
			}
			return true;
		}

		/// <summary>
		/// Stops the timer first so the shutdown runs once per timer, not on every tick.
		/// </summary>
		public void OnBTCloseTimerTick(object sender, EventArgs eventArgs)
		{
			this.StopBTCloseTimer();
			this.ShutdownBT();
		}

		public DispatcherTimer m_btCloseTimer;
	}
}
