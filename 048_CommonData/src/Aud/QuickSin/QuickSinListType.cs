/*
 * List kinds for QuickSin: Normal, Hfe, HfeLp and Practice.
 */
using Common.Interfaces.Data;

namespace Common.Data.Aud.QuickSin
{
    public enum QuickSinListType
    {
        Normal,
        Hfe,
        HfeLp,
        Practice
    }
}
