/*
 * Declares a minimal read-only contract pairing a signal type with an earside.
 */
using Common.Interfaces.Enums;


namespace Common.Interfaces.Core.Aud
{
public interface ISignal
{
	SignalType Signal { get; }
	Earside Earside { get; }
}
}
