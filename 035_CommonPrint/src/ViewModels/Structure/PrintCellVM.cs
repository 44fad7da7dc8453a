/*
 * Only the element and the four position and size values are written to JSON; ParentPage is not,
 * and is filled in by the page when the cell is added to its Cells collection. Each setter goes
 * through SetProperty, so a bound view follows a moved or resized cell.
 */
using Common.Print.ViewModels.Standard;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.ViewModels.Structure
{
    /// <summary>
    /// A print element placed on a page, at Cell_X/Cell_Y of the work area, in 1/96 inch.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintCellVM : PropertyChangeHelper
    {
        private double m_cellX;
        private double m_cellY;
        private double m_width;
        private double m_height;

        /// <summary>
        /// The element is serialized inside its cell, so a template file holds each element's
        /// JsonProperty members within the cell that places it.
        /// </summary>
        [JsonProperty]
        public PrintElementViewModel PrintElementVM { get; set; }

        /// <summary>The page holding the cell</summary>
        public PrintPageLayoutVM ParentPage { get; set; }

        [JsonProperty]
        public double Cell_X
        {
            get => m_cellX;
            set => SetProperty(value, ref m_cellX);
        }

        [JsonProperty]
        public double Cell_Y
        {
            get => m_cellY;
            set => SetProperty(value, ref m_cellY);
        }

        [JsonProperty]
        public double Width
        {
            get => m_width;
            set => SetProperty(value, ref m_width);
        }

        [JsonProperty]
        public double Height
        {
            get => m_height;
            set => SetProperty(value, ref m_height);
        }
    }
}
