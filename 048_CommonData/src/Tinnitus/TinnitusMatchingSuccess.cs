/*
 * Result of tinnitus matching; Undefined is zero and so is the default.
 */
namespace Common.Data.Tinnitus;

public enum TinnitusMatchingSuccess
{
    Undefined = 0,
    Complete,
    Partial,
    NoResponse
}
