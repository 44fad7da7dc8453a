/*
 * Reports whether hardware is available, and hands out or releases an IHitControl.
 */
namespace Common.Interfaces.Core.Hit
{
    public interface IHitApi
    {
        bool IsHardwareAvailable { get; }

        IHitControl ActivateHitControl();
        void DeactivateHitControl();
    }
}
