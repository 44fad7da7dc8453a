using System;

namespace Seldavex.MvvmTools.Interfaces
{
    /// <summary>
    /// A view model shown in a window of its own; WindowsType is the Window type created for it.
    /// </summary>
    public interface IWindowViewModel : IViewModel
    {
        Type WindowsType { get; }
    }
}
