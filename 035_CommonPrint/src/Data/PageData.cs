using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Controls;
using Common.Print.Data.Enums;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;

namespace Common.Print.Data
{
    /// <summary>
    /// Paper, orientation and margins of a template's pages. DesignPageSize is the paper the cells
    /// were laid out on when the template was saved.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class PageData : PropertyChangeHelper
    {
        private PageSizeTypes m_pageType = PageSizeTypes.Letter;
        private Orientation m_pageOrientation = Orientation.Vertical;
        private Thickness m_pageMargin;

        [JsonProperty]
        public PageSizeTypes PageType
        {
            get => m_pageType;
            set
            {
                if (SetProperty(value, ref m_pageType))
                {
                    OnPropertyChanged(nameof(PageSize));
                }
            }
        }

        /// <summary>Vertical is portrait, Horizontal landscape</summary>
        [JsonProperty]
        public Orientation PageOrientation
        {
            get => m_pageOrientation;
            set
            {
                if (SetProperty(value, ref m_pageOrientation))
                {
                    OnPropertyChanged(nameof(PageSize));
                }
            }
        }

        [JsonProperty]
        public Thickness PageMargin
        {
            get => m_pageMargin;
            set => SetProperty(value, ref m_pageMargin);
        }

        [JsonProperty]
        public PageSizeTypes DesignPageSize { get; set; } = PageSizeTypes.Letter;

        public Size PageSize => PaperSizeManager.Size(m_pageType, m_pageOrientation);

        /// <summary>The page (this one's when none is given) less the margins</summary>
        public Size GetWorkAreaSize(Size? pageSize = null)
        {
            var size = pageSize ?? PageSize;
            return new Size(System.Math.Max(0, size.Width - m_pageMargin.Left - m_pageMargin.Right),
                System.Math.Max(0, size.Height - m_pageMargin.Top - m_pageMargin.Bottom));
        }

        [OnSerializing]
        internal void OnSerializing(StreamingContext context)
        {
            // The cells are saved as laid out on the current paper.
            DesignPageSize = m_pageType;
        }
    }
}
