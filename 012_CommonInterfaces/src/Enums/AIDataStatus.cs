/*
 * AI data states, numbered implicitly, so Processing is 3, after Completed.
 */
namespace Common.Interfaces.Enums
{
    public enum AIDataStatus
    {
        Ready,
        Sending,
        Completed,
        Processing
    }
}
