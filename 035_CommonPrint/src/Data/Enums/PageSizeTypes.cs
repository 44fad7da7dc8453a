using System.Printing;

namespace Common.Print.Data.Enums
{
    /// <summary>
    /// The paper sizes a template can be laid out on. Each value equals the matching
    /// <see cref="PageMediaSizeName"/> value (see PageSizeTypesExtensions.PageMediaSizeName).
    /// </summary>
    public enum PageSizeTypes
    {
        Letter = (int)PageMediaSizeName.NorthAmericaLetter,
        Legal = (int)PageMediaSizeName.NorthAmericaLegal,
        Executive = (int)PageMediaSizeName.NorthAmericaExecutive,
        Tabloid = (int)PageMediaSizeName.NorthAmericaTabloid,
        A3 = (int)PageMediaSizeName.ISOA3,
        A4 = (int)PageMediaSizeName.ISOA4,
        A5 = (int)PageMediaSizeName.ISOA5,
        B5 = (int)PageMediaSizeName.ISOB5Envelope,
        B4 = (int)PageMediaSizeName.ISOB4
    }
}
