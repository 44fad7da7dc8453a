/*
 * Defines a four-value enumeration for reporting power status levels.
 */
namespace Common.Interfaces.Hardware
{
    public enum PowerStatus
    {
      /// <summary>
      /// First member, so zero and the default for unassigned fields.
      /// </summary>
      None
    , Normal
    , BelowNormal
    , AboveNormal
    }
}
