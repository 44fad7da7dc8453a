using System;
using System.Collections.Generic;
using System.Windows.Threading;

using Common.Interfaces.Core.Aud;
using Common.Interfaces.Core.Rem;
using Common.Interfaces.Enums;
using Common.Interfaces.Hardware;

using Hardware.CommonHardware;

namespace Hardware.AWRCHardware
{
	/// <summary>
	/// Rest of AWRC: the session with the device, opening and closing, the input pins, the mixer
	/// lines and the registers behind them (envelopes, routings, switches, power).
	/// </summary>
	public unsafe partial class AWRC
	{
		/// <summary>
		/// Envelope masks: every output shut or open.
		/// </summary>
		internal enum Envelopes
		{
			None = 0,
			All = 0x3fff,
		}

		// Registers of the device; the mixer (0x34) is written by MixerLine.
		private const byte EnvelopesCommand = 0x30;
		private const byte RoutingsCommand = 0x31;
		private const byte AcSwitchesCommand = 0x32;
		private const byte AcOutSwitchesCommand = 0x33;
		private const byte AcOutAttnSwitchesCommand = 0x35;
		private const byte PowerCommand = 0x47;
		private const byte BtSwitchesCommand = 0x48;

		/// <summary>
		/// The inputs of every mixer line.
		/// </summary>
		private static readonly InputPinType[] s_inputPins =
		{
			InputPinType.TalkMicSpeaker, InputPinType.TalkMicLink, InputPinType.RemRight, InputPinType.ExtReference,
			InputPinType.ExtLeft, InputPinType.ExtRight, InputPinType.ReferenceMic, InputPinType.RemLeft,
		};

		/// <summary>
		/// The session with the device, created on first use; null when the hardware has no id.
		/// </summary>
		public override CModeSwitch* ModeSwitch
		{
			get
			{
				if (this.m_modeSwitch == null && this.m_hardware != null)
				{
					this.m_modeSwitch = this.CreateModeSwitch(this.m_hardware.Id);
				}
				return this.m_modeSwitch;
			}
		}

		/// <summary>
		/// Opens the device with the lines of its mixer, its EEPROM calibration (loaded) and its REM
		/// calibration (from its product data); false without a session or when no device answers.
		/// It gets no probe monitor: its mixer has no line for one (MON3 and its feeds).
		/// </summary>
		public override bool Open(bool quickOpen)
		{
			lock (this)
			{
				base.Open(quickOpen);
				CModeSwitch* modeSwitch = this.ModeSwitch;
				CProductSignature signature;
				if (modeSwitch == null || !modeSwitch->ReadSignature(&signature))
				{
					return false;
				}
				if (this.m_mixerLines.Count == 0)
				{
					List<InputPinType> inputTypes = new List<InputPinType>(s_inputPins);
					foreach (OutputPinType outputPin in NativeMethods.OutputPins)
					{
						this.m_mixerLines[outputPin] = new MixerLine(modeSwitch, outputPin, inputTypes);
					}
				}
				this.IsOpen = true;
				this.OpenRemHit(modeSwitch, () =>
				{
					// Both probes come in one recording: the right reader starts and stops with the left.
					AWRCFftReader[] readers = new AWRCFftReader[2];
					var fftControl = new Cores.RemHit.FftControl(0, this, (core, fft) => readers[core] = new AWRCFftReader(core, fft, this, null));
					readers[1].SetMaster(readers[0]);
					readers[0].SetSlave(readers[1]);
					return fftControl;
				});
				if (this.m_hitCalibration == null)
				{
					this.m_hitCalibration = new HitCalibration(this.m_hardware, 0, 0);
				}
				return true;
			}
		}

		/// <summary>
		/// Unless quick opened, the outputs are shut and unrouted first. Bluetooth stays on for a
		/// while after a close (until the close timer ticks); a shutdown turns it off at once and ends
		/// the session.
		/// </summary>
		public override void CloseEx(bool shutdown)
		{
			lock (this)
			{
				if (this.IsOpen && !this.m_isQuickOpen)
				{
					this.m_envelopes = 0;
					this.UpdateEnvelopes(false);
					this.m_routings = 0;
					this.m_acOutSwitches = 0;
					this.UpdateSwitches();
				}
				if (shutdown)
				{
					this.StopBTCloseTimer();
					this.ShutdownBT();
				}
				else if (this.m_btSwitches != 0)
				{
					this.StartBTCloseTimer();
				}
				base.CloseEx(shutdown);
				this.m_mixerLines.Clear();
				this.m_levels.Clear();
				this.m_levelsThatNeedUpdate.Clear();
				if (shutdown && this.m_modeSwitch != null)
				{
					CModeSwitch.Destroy(this.m_modeSwitch);
					this.m_modeSwitch = null;
				}
			}
		}

		private void StartBTCloseTimer()
		{
			if (this.m_btCloseTimer == null)
			{
				this.m_btCloseTimer = new DispatcherTimer();
				this.m_btCloseTimer.Interval = TimeSpan.FromSeconds(30);
				this.m_btCloseTimer.Tick += this.OnBTCloseTimerTick;
			}
			this.m_btCloseTimer.Start();
		}

		/// <summary>
		/// The AWRC has no patient response button.
		/// </summary>
		public bool IsPatientResponsePushed
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// The maximum depends on the output alone.
		/// </summary>
		public override double GetMaxLevel(OutputType outputType, SignalType signalType, int? frequency)
		{
			return this.GetMaxLevel(outputType);
		}

		/// <summary>
		/// The monitor of the device is its sound monitor; its audiometer is created on first use.
		/// </summary>
		public override T GetInterface<T>()
		{
			if (typeof(T) == typeof(IHardwareMonitor))
			{
				return this.m_monitor as T;
			}
			if (typeof(T) == typeof(IAudiometer))
			{
				return (T)(this.m_audiomter ?? (this.m_audiomter = new Cores.Core.Aud.Audiometer(this.m_hardware, IntPtr.Zero)));
			}
			if (typeof(T) == typeof(IProbeMonitor))
			{
				return this.m_probeMonitor as T;
			}
			if (typeof(T) == typeof(IHitCalibration))
			{
				return this.m_hitCalibration as T;
			}
			if (this.TryGetRemHitInterface(out T remHitInterface))
			{
				return remHitInterface;
			}
			return base.GetInterface<T>();
		}

		internal InputPinType GetInputPin(InputType inputType)
		{
			switch (inputType)
			{
				case InputType.RefMic:
					return InputPinType.ReferenceMic;
				case InputType.RefMicRemoteo:
					return InputPinType.ExtReference;
				case InputType.TubeLeft:
					return InputPinType.RemLeft;
				case InputType.TubeRight:
					return InputPinType.RemRight;
				case InputType.In1:
					return InputPinType.TalkMicLink;
				case InputType.In2:
					return InputPinType.TalkMicSpeaker;
				case InputType.Out1:
					return InputPinType.ExtLeft;
				case InputType.Out2:
					return InputPinType.ExtRight;
			}
			throw new ArgumentException("InputType unknown");
		}

		/// <summary>
		/// Null while the device is closed or when it has no line for the pin.
		/// </summary>
		internal MixerLine GetMixerLine(OutputPinType outputType)
		{
			MixerLine mixerLine;
			this.m_mixerLines.TryGetValue(outputType, out mixerLine);
			return mixerLine;
		}

		/// <summary>
		/// Damps the mixer line of the output (dB; MUTE_DAMPING mutes it). No amplifier follows the
		/// mixer, so the line takes the larger of the damping and the amplifier's one.
		/// </summary>
		internal void SetDampingAmp(OutputPinType outputType, double damping, double amp)
		{
			MixerLine mixerLine = this.GetMixerLine(outputType);
			if (mixerLine != null)
			{
				mixerLine.SetInternalDamping(Math.Max(damping, amp));
			}
		}

		/// <summary>
		/// Writes what changed: each pending level as the damping of its line below the output's
		/// maximum, the lines, the switches and the envelopes.
		/// </summary>
		public override void Apply()
		{
			lock (this)
			{
				if (!this.IsOpen)
				{
					return;
				}
				foreach (OutputPinType outputPin in this.m_levelsThatNeedUpdate)
				{
					this.SetDampingAmp(outputPin, this.GetMaxLevel(outputPin) - this.m_levels[outputPin]);
				}
				this.m_levelsThatNeedUpdate.Clear();
				foreach (MixerLine mixerLine in this.m_mixerLines.Values)
				{
					if (mixerLine.NeedUpdate)
					{
						mixerLine.Update();
					}
				}
				this.UpdateSwitches();
				this.UpdateBtSwitches();
				this.UpdateEnvelopes(false);
			}
		}

		/// <summary>
		/// Only the envelopes of lines that carry a signal are opened.
		/// </summary>
		internal bool UpdateEnvelopes(bool wait)
		{
			this.m_setEnvelopes = this.m_envelopes & this.CalcEnvelopeMask();
			return this.WriteRegister(EnvelopesCommand, this.m_setEnvelopes, ref this.m_prevEnvelopes, wait);
		}

		internal bool UpdateSwitches()
		{
			bool written = this.WriteRegister(RoutingsCommand, this.m_routings, ref this.m_prevRoutings, false);
			written &= this.WriteRegister(AcSwitchesCommand, this.m_acSwitches, ref this.m_prevAcSwitches, false);
			written &= this.WriteRegister(AcOutSwitchesCommand, this.m_acOutSwitches, ref this.m_prevAcOutSwitches, false);
			written &= this.WriteRegister(AcOutAttnSwitchesCommand, this.m_acOutAttnSwitches, ref this.m_prevAcOutAttnSwitches, false);
			return written;
		}

		internal bool UpdateBtSwitches()
		{
			return this.WriteRegister(BtSwitchesCommand, this.m_btSwitches, ref this.m_prevBtSwitches, false);
		}

		/// <summary>
		/// Writes the value (16 bits) when it differs from the one written last; false when the device
		/// is closed or the write fails.
		/// </summary>
		private bool WriteRegister(byte command, int value, ref int prevValue, bool wait)
		{
			if (value == prevValue)
			{
				return true;
			}
			CModeSwitch* modeSwitch = this.ModeSwitch;
			ushort data = (ushort) value;
			if (!this.IsOpen || !NativeMethods.WriteCommand((CHidSwitch*) modeSwitch, command, 0, 1, (byte*) &data, sizeof(ushort), wait))
			{
				return false;
			}
			prevValue = value;
			return true;
		}

		/// <summary>
		/// Reads the three supply voltages (millivolts) into m_power, in volts. A reading younger
		/// than a second is reused. False when the device is closed or cannot be read.
		/// </summary>
		public override bool UpdatePower(IHardwarePower power)
		{
			if (!this.IsOpen || this.ModeSwitch == null)
			{
				return false;
			}
			DateTime now = DateTime.Now;
			if (this.m_power != null && now - this.m_lastPowerUpdate < TimeSpan.FromSeconds(1))
			{
				return true;
			}
			ushort* millivolts = stackalloc ushort[3];
			if (!this.m_modeSwitch->ReadCommand(PowerCommand, millivolts, 3 * sizeof(ushort)))
			{
				return false;
			}
			double[] volts = new double[3];
			for (int i = 0; i < 3; i++)
			{
				volts[i] = millivolts[i] / 1000.0;
			}
			this.m_power = volts;
			this.m_lastPowerUpdate = now;
			return true;
		}
	}
}
