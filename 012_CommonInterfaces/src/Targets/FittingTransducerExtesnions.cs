/*
 * Groups FittingTransducer values into insert and loudspeaker families, collapses each family to
 * one base member, and maps an ITransducer's Type and SubType onto a FittingTransducer. Every
 * value ToFittingTransducer can return is already its own base under GetBase.
 */
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Enums;
using System;

namespace Common.Interfaces.Targets
{
    public static class FittingTransducerExtesnions
    {
        public static bool IsInsert(
            this FittingTransducer ft)
        {
            // True only for the two insert members; Tdh, Circumaural and the rest are not inserts.
            return ft == FittingTransducer.InsertTip ||
                ft == FittingTransducer.InsertEarMold;
        }

        public static bool IsFF(
            this FittingTransducer ft)
        {
            // True only for the three loudspeaker angles, the same family GetBase folds into
            // Loudspeaker0.
            return ft == FittingTransducer.Loudspeaker0 ||
                ft == FittingTransducer.Loudspeaker45 ||
                ft == FittingTransducer.Loudspeaker90;
        }

        public static FittingTransducer GetBase(
            this FittingTransducer ft)
        {
            // InsertEarMold folds into InsertTip, and the 45 and 90 loudspeakers fold into
            // Loudspeaker0; every other member, Undefined included, comes back unchanged.
            switch (ft)
            {
                case FittingTransducer.InsertTip:
                case FittingTransducer.InsertEarMold:
                    return FittingTransducer.InsertTip;
                case FittingTransducer.Loudspeaker0:
                case FittingTransducer.Loudspeaker45:
                case FittingTransducer.Loudspeaker90:
                    return FittingTransducer.Loudspeaker0;
            }
            return ft;
        }

        public static FittingTransducer ToFittingTransducer(
            this ITransducer transducer)
        {
            // A null transducer is handled like one whose Type is Undefined, so callers need not
            // check for null first.
            if (transducer == null ||
                transducer.Type == TransducerType.Undefined)
            {
                return FittingTransducer.Undefined;
            }
            switch(transducer.Type)
            {
                case TransducerType.AC:
                    // Only the Inserts subtype gives InsertTip; any other AC subtype falls to Tdh,
                    // so InsertEarMold is never produced here.
                    switch(transducer.SubType)
                    {
                        case TransducerSubType.Inserts:
                            return FittingTransducer.InsertTip;
                        default:
                            return FittingTransducer.Tdh;
                    }
                case TransducerType.FF:
                    return FittingTransducer.Loudspeaker0;
                // Any other transducer type yields Undefined, so AD629, Sennheiser_HDA200 and
                // Circumaural are never produced here.
                default:
                    return FittingTransducer.Undefined;
            }
        }
    }
}
