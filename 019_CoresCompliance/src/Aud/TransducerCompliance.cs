/*
 * Runs the inherited Validate on a tone audiometry data set; on failure it sends the pending
 * compliance event to the current control, if one exists, and starts a new one.
 */
using Common.Data.Aud.Audiometry;


namespace Cores.Compliance.Aud
{
    internal class TransducerCompliance : BaseAudValidationClass
    {
        internal bool UsingNonProtocolTransducer(AudiometryDataSet toneDataSet)
        {
            var valid = Validate(toneDataSet);

            if (!valid)
            {
                AudComplianceControl.Current?.SendEvent(ComplianceEvent);
                // Replacing the event after sending it gives the next check a fresh event to fill.
                ComplianceEvent = new AudComplianceEvent();
                return false;
            }

            foreach(var dataPoint in toneDataSet)
            {

            }
            return false;
        }
    }
}
