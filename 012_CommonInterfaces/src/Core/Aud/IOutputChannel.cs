using System;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Routing of one transducer to one earside and output; it can be cloned and compared for equality.
/// </summary>
public interface IOutputChannel : ICloneable, IEquatable<IOutputChannel>
{
	/// <summary>
	/// Earside the output is routed to
	/// </summary>
	Earside Earside { get; }

	/// <summary>
	/// Output type
	/// </summary>
	OutputType OutputType { get; }

	/// <summary>
	/// Transducer connected to this output
	/// </summary>
	ITransducer Transducer { get; }
}
}
