/*
 * Kind of Vo data; Undefined is zero, and the other three values are fixed at 1 to 3.
 */
namespace Common.Data.Vo;

public enum VoDataType
{
    Undefined = 0,
    InsideEar = 1,
    HearingAid = 2,
    Portrait = 3
}
