/*
 * A header text element bound to header slot 3 and sized 370 by 60, which uses a built-in
 * three-paragraph RTF template when loading leaves it without text.
 */
using Common.Localization.Properties;



namespace Common.Print.ViewModels.Standard
{
    public class PrintHeaderClientElementViewModel : PrintHeaderTextElementViewModel
    {
        /// <summary>
        /// RTF in Segoe UI at 9 pt (fs18 is in half-points) with one paragraph per placeholder
        /// token; the tokens go into Text unchanged.
        /// </summary>
        private const string DefaultText =
            @"{\rtf1\ansi\ansicpg1252\uc1\htmautsp\deff2{\fonttbl{\f0\fcharset0 Times New Roman;}{\f2\fcharset0 Segoe UI;}}{\colortbl\red0\green0\blue0;\red255\green255\blue255;}\loch\hich\dbch\pard\plain\ltrpar\itap0{\lang1033\fs18\f2\cf0 \cf0\ql\sl15\slmult0{\f2 {\ltrch $cfull}\li0\ri0\sa0\sb0\fi0\ql\sl15\slmult0\par}
{\f2 {\ltrch $caddress}\li0\ri0\sa0\sb0\fi0\ql\sl15\slmult0\par}
{\f2 {\ltrch $cphone}\li0\ri0\sa0\sb0\fi0\ql\sl15\slmult0\par}
}
}";

        public PrintHeaderClientElementViewModel() : base(3)
        {
            Name = PrintModuleResources.ClientHeaderText;
        }

        public override double? DefaultWidth
        {
            get
            {
                return 370;
            }
        }

        public override double? DefaultHeight
        {
            get
            {
                return 60;
            }
        }

        public override bool Load(bool printing)
        {
            base.Load(printing);

            // base.Load has already tried slot 3 through UpdateText, so the template is used only
            // when that slot has no text; assigning Text also stores the template under key 3 in
            // the header dictionary.
            if (Text == null)
                Text = DefaultText;
            return true;
        }
    }
}
