using System.Linq;
using Common.Interfaces.Enums;


namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Routing queries on ISignalChannel; despite the file name they extend signal channels.
/// </summary>
public static class SignalChannelExtensions
{
	/// <summary>
	/// Checkst if output channel exists
	/// </summary>
	/// <param name="channel"> output channel </param>
	/// <returns> true if channel is not null and contains at least output channel </returns>
	public static bool HasOutput(this ISignalChannel channel) => channel.OutputChannels.Count != 0;

	/// <summary>
	/// Output channaels sides that signal is routed to.
	/// </summary>
	/// <param name="channel"> signal channel </param>
	/// <returns> sides bitwise or'ed </returns>
	public static Earside OutputEarside(this ISignalChannel channel) {
		var output_side = Earside.None;
		// HasOutput and this loop read OutputChannels without a null check, so the list must not
		// be null here.
		foreach (var c in channel.OutputChannels)
			output_side = output_side.Intersect(c.Earside);
		return output_side;
	}

	/// <summary>
	/// Is signal channel routed to given output channel
	/// </summary>
	/// <param name="outputChannel"> checked output channel </param>
	/// <returns> true if signal is routed to output channel </returns>
	public static bool IsRoutedTo(this ISignalChannel channel, OutputType toOutputType) => channel.OutputChannels?.Any(c => ((int)c.OutputType & ~0x60000000) == ((int)toOutputType & ~0x60000000)) ?? false;

	/// <summary>
	/// Is signal channel routed to given earside
	/// </summary>
	/// <param name="side">Output side to check</param>
	/// <returns> true if output channel is routed to side </returns>
	public static bool IsRoutedTo(this ISignalChannel channel, Earside toOutputEarside) => channel.OutputChannels?.Any(c => c.Earside.Includes(toOutputEarside)) ?? false;

	/// <summary>
	/// Is signal channel routed to given earside
	/// </summary>
	/// <param name="side">Output side to check</param>
	/// <returns> true if output channel is routed to side </returns>
	public static bool IsRoutedTo(this ISignalChannel channel, int toOutputSide) => channel.OutputChannels?.Any(c => c.Earside.Includes(toOutputSide)) ?? false;
}

/// <summary>
/// Helpers that combine an output type with an earside and compare channels.
/// </summary>
public static class OutputChannelExtensions
{
	/// <summary>
	/// <see cref="OutputType"/> with actual earside set
	/// </summary>
	/// <param name="outputChannel"> output channel to query </param>
	public static OutputType FullOutputType(this IOutputChannel outputChannel) => outputChannel.OutputType.AddEarside(outputChannel.Earside);

	/// <summary>
	/// <see cref="OutputType"/> with user earside
	/// </summary>
	/// <param name="outputChannel"> output channel to query </param>
	/// <param name="earside"> given earside </param>
	public static OutputType FullOutputType(this IOutputChannel outputChannel, Earside earside) => outputChannel.OutputType.AddEarside(earside);

	/// <summary>
	/// Checks if output channels are really equal
	/// </summary>
	/// <param name="outputChannel"> output channel to check </param>
	/// <param name="checkOutputChannel"> other output channel </param>
	/// <returns> true if othertype and side are equal </returns>
	public static bool IsEqual(this IOutputChannel outputChannel, IOutputChannel checkOutputChannel) => outputChannel.OutputType == checkOutputChannel.OutputType && outputChannel.Earside == checkOutputChannel.Earside;

	/// <summary>
	/// Checks if output channel can be replaced given <see cref="OutputType"/>.
	/// </summary>
	/// <param name="outputChannel"> output channel </param>
	/// <param name="outputType"> given output type </param>
	/// <returns> true if output type is same and the side can replace the given type </returns>
	public static bool Includes(this IOutputChannel outputChannel, OutputType outputType) => outputChannel.OutputType.Output() == outputType.Output() && outputChannel.Earside.Includes(outputType.Earside());

	/// <summary>
	/// Checks if output channel can be replaced given <see cref="OutputType"/> and <see cref="Earside"/>.
	/// </summary>
	/// <param name="outputChannel"> output channel </param>
	/// <param name="outputType"> given output type </param>
	/// <param name="earside"> given earside </param>
	/// <returns> true if output type is same and the side can replace the given type </returns>
	public static bool Includes(this IOutputChannel outputChannel, OutputType outputType, Earside earside) => outputChannel.OutputType.Output() == outputType.Output() && outputChannel.Earside.Includes(earside);

	/// <summary>
	/// Checks if output channel can be replaced
	/// </summary>
	/// <param name="outputChannel"> output channel to check </param>
	/// <param name="checkOutputChannel"> other output channel </param>
	/// <returns> true if output type is same and the side can replace the side of check output channel </returns>
	public static bool Includes(this IOutputChannel outputChannel, IOutputChannel checkOutputChannel) => outputChannel.OutputType == checkOutputChannel.OutputType && outputChannel.Earside.Includes(checkOutputChannel.Earside);
}
}
