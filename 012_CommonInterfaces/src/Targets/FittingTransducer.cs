/*
 * Lists output transducers for a fitting; only Undefined and Tdh carry Description labels, which
 * read Automatic and Headphones.
 */
using System.ComponentModel;

namespace Common.Interfaces.Targets
{
    public enum FittingTransducer
    {
        [Description("Automatic")]
        Undefined = 0,
        InsertTip = 1,
        InsertEarMold = 2,
        [Description("Headphones")]
        Tdh = 3,
        Loudspeaker0 = 4,
        Loudspeaker45 = 5,
        Loudspeaker90 = 6,
        AD629 = 7,
        Sennheiser_HDA200 = 8,
        Circumaural = 9,
    }
}
