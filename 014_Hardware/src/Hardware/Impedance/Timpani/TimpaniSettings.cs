/*
 * Holds the single user setting, shown in the device group, that decides whether connecting the
 * device starts an automatic transfer.
 */
namespace Hardware.Impedance.Timpani {
    using Common.Config;
    using Common.Config.Attributes;

    internal class TimpaniSettings : RootSettings {
        private bool d;

        [Group("Device_Group")]
        [Label("Transfer on Connect")]
        public bool TransferOnConnect { get => d; set => SetProperty(value, ref d, "TransferOnConnect"); }
    }
}
