/*
 * Exposes a reward path as a Uri that raises property-change notifications when it changes.
 */
using System;
using System.ComponentModel;

namespace Modules.VROAModule.Base
{
    public interface IRewardPathSource : INotifyPropertyChanged
    {
        Uri SelectedPath { get; }
    }
}
