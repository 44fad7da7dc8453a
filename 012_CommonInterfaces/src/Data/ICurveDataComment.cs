/*
 * Editable free-text comment attached to curve data.
 */
namespace Common.Interfaces.Data
{
    public interface ICurveDataComment
    {
        string Comment { get; set; }
    }
}
