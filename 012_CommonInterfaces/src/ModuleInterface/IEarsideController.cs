using System.ComponentModel;
using Common.Interfaces.Enums;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>The ear chosen in the program.</summary>
    public interface IBaseEarsideController : INotifyPropertyChanged
    {
        Earside Earside { get; set; }
    }

    /// <summary>The ear chosen in the program and which choices are offered.</summary>
    public interface IEarsideController : IBaseEarsideController
    {
        /// <summary>While true, both ears can't be chosen.</summary>
        bool IsBothDisabled { get; set; }

        /// <summary>Leaves one ear chosen.</summary>
        void MakeSingleEarside();

        /// <summary>Chooses the default ear.</summary>
        void MakeDefaultEarside();

        /// <summary>Switches to the other ear.</summary>
        void Toggle(bool active);
    }
}
