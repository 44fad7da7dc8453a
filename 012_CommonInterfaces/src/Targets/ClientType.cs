/*
 * Names the client category, with zero reserved for an unset value.
 */
namespace Common.Interfaces.Targets
{
    public enum ClientType
    {
        Undefined = 0,
        Pediatric = 1,
        Adult = 2,
    }
}
