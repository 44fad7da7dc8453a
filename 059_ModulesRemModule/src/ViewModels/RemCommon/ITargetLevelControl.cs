using System.ComponentModel;

using Common.SelviTixUiElements.Module.ViewModels.Rem;

using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Commands;

namespace Modules.RemModule.ViewModels.RemCommon {
	/// <summary>
	/// Control for target display. Maintains list of target levels and target curves
	/// </summary>
	public interface ITargetLevelControl : INotifyPropertyChanged {

		/// <summary>
		/// Returns a list of all available target levels
		/// </summary>
		IObservableCollection<TargetLevel> TargetLevels { get; }

		/// <summary>
		/// The currently selected level
		/// </summary>
		int Level { get; set; }

		/// <summary>
		/// A list of all available left targets which correspend to the selected target level
		/// </summary>
		IObservableCollection<ITargetCurveViewModel> LeftTargets { get; }
		/// <summary>
		/// A list of all available right targets which correspend to the selected target level
		/// </summary>
		IObservableCollection<ITargetCurveViewModel> RightTargets { get; }

	}
}
