using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;


namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Patient response button state; it raises notifications when that state changes.
/// </summary>
public interface IPatientResponse : INotifyPropertyChanged
{
	// external patient response switch
	bool IsEnabled { get; set; }

	// response push state (direct or machine response push button)
	bool IsPushed { get; }
}
}
