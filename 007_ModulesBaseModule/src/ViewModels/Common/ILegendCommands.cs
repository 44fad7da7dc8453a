/*
 * Declares the commands a legend item exposes: delete it, copy it to the opposite ear, or edit its
 * data or comments.
 */
using System.Windows.Input;

namespace Modules.BaseModule.ViewModels.Common
{
    public interface ILegendCommands
    {
        ICommand DeleteLegendItemCommand { get; }
        ICommand CopyLegendItemToOppositeEarCommand { get; }
        ICommand EditLegendItemDataCommand { get; }
        ICommand EditLegendItemCommentsCommand { get; }

    }
}
