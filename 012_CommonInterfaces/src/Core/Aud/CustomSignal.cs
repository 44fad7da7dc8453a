/*
 * Declares read-only contracts for couplers with correction file lists, for custom signals tagged
 * with a signal type, and for a manager that answers file and calibration-offset queries per
 * signal type.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
public interface ICoupler
{
	string Id { get; }

	string Name { get; }

	string[] CorrectionFiles { get; }
}

public interface ICustomSignal
{
	string Name { get; }

	string ToolTip { get; }

	CustomSignalType SignalType { get; }

	SignalType Signal { get; }
}


public interface ICustomSignalManager
{
	string GetFile(SignalType signal);

	double GetCalibrationOffset(SignalType signal);

	IEnumerable<ICustomSignal> CustomSignals { get; }
}
}
