/*
 * Maps the page-size enum to WPF print types and to screen sizes in 96-per-inch units for laying
 * out printed pages. Size reads portrait dimensions from a fixed table. The two-argument Size
 * swaps them for landscape. Ratio scales a page's width or height against Letter dimensions plus
 * optional margins.
 */
using System;
using System.Printing;
using System.Windows;

namespace Common.Print.Data.Enums
{
    public static class PageSizeTypesExtensions
    {
        /// <summary>
        /// Casts by underlying integer value, so each PageSizeTypes member must share its number
        /// with the PageMediaSizeName it stands for.
        /// </summary>
        public static PageMediaSizeName PageMediaSizeName(this PageSizeTypes type)
        {
            return (PageMediaSizeName)type;
        }

        public static PageMediaSize PageMediaSize(this PageSizeTypes type)
        {
            return new PageMediaSize(type.PageMediaSizeName());
        }

        /// <summary>
        /// Returns portrait dimensions; any value not listed in the switch falls through to the
        /// exception.
        /// </summary>
        public static Size Size(this PageSizeTypes type)
        {
            // multiply by 96 (DPI), so a letter size sheet will be 8.5 inches wide
                switch (type)
                {
                // letter size
                case PageSizeTypes.Letter:
                    return new Size(816, 1056);

                // 14 inches tall
                case PageSizeTypes.Legal:
                    return new Size(816, 1344);

                // executive sized
                case PageSizeTypes.Executive:
                    return new Size(696, 1012.8000000000001);

                // 17 inches tall
                case PageSizeTypes.Tabloid:
                    return new Size(1056, 1632);

                // A3
                case PageSizeTypes.A3:
                    return new Size(1122.5196850393702, 1587.4015748031497);

                // A4
                case PageSizeTypes.A4:
                    return new Size(793.7007874015749, 1122.5196850393702);

                // A5
                case PageSizeTypes.A5:
                    return new Size(559.3700787401575, 793.7007874015749);

                // B5
                case PageSizeTypes.B5:
                    return new Size(665.1968503937007, 944.8818897637796);

                // B4
                case PageSizeTypes.B4:
                    return new Size(944.8818897637796, 1334.1732283464567);
            }

            throw new Exception("Invalid page dimensions");
        }

        /// <summary>
        /// Size is a struct, so swapping Width and Height changes only this local copy; Letter in
        /// landscape comes out 1056 by 816.
        /// </summary>
        public static Size Size(this PageSizeTypes type, bool portrait)
        {
            if (portrait)
                return type.Size();

            var size = type.Size();
            var oldWidth = size.Width;
            size.Width = size.Height;
            size.Height = oldWidth;

            return size;
        }

        /// <summary>
        /// Letter with no margins returns 1 directly, the same as 816 / 816. Otherwise, in
        /// portrait, A4 with no margins gives 793.70 / 816, about 0.973. In landscape the portrait
        /// height is divided by 1056 plus the margin height.
        /// </summary>
        public static double Ratio(this PageSizeTypes type, Size? margins = null, bool portrait = true)
        {
            if (type == PageSizeTypes.Letter && !margins.HasValue)
                return 1;

            var size = type.Size();
            if (portrait)
                return size.Width / (816 + (margins?.Width ?? 0.0));

            return size.Height / (1056 + (margins?.Height ?? 0.0));
        }
    }
}
