/*
 * Print header elements that keep their RTF text in the HeaderText dictionary from
 * PrintHeaderSettings, keyed by header slot number, rather than in their own JSON. Every Text
 * assignment updates both the base text and the entry for the current HeaderId, and changing
 * HeaderId reloads Text from the new slot. Only HeaderId is written to JSON, because Text is
 * ignored. After serialization the serialization callback stores the current text in the
 * dictionary, and after deserialization the text is read back from it. The logo variant uses slot
 * 2 with a 450 by 90 default size.
 */
using System;
using System.Collections.Generic;
using Common.Print.Model;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Helpers;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using System.Runtime.Serialization;



namespace Common.Print.ViewModels.Standard
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class PrintHeaderTextElementViewModel : PrintTextElementViewModel
    {
        /// <summary>
        /// Slot key used for every read and write of the header dictionary; it is 1 unless a
        /// constructor or the setter changes it.
        /// </summary>
        private int m_headerId = 1;

        public PrintHeaderTextElementViewModel(int headerId)
        {
            m_headerId = headerId;
            Name = PrintModuleResources.CommonHeaderText;
            GroupId = "Header";
            UpdateStatusText();
        }

        public PrintHeaderTextElementViewModel() : this(1)
        {
        }

        public override double? DefaultWidth
        {
            get
            {
                return 450;
            }
        }

        public override double? DefaultHeight
        {
            get
            {
                return 125;
            }
        }

        private   Dictionary<int, string> HeaderText
        {
            get { return PrintHeaderSettings.HeaderText; }
        }

        [JsonProperty]
        public int HeaderId
        {
            get => m_headerId;
            set
            {
                // SetProperty returns true only on a real change, so assigning the same id leaves
                // Text untouched.
                if (SetProperty(value, ref m_headerId))
                {
                    UpdateText();
                    UpdateStatusText();
                }
            }
        }

        protected void UpdateText()
        {
            // Example: with HeaderId 2 and no entry for key 2, Text becomes null, and the Text
            // setter then stores null under key 2.
            if (HeaderText.TryGetValue(m_headerId, out var text))
            {
                Text = text;
            }
            else
            {
                Text = null;
            }
        }

        private void UpdateStatusText()
        {
            StatusText = Name;
        }

        [OnSerialized]
        internal void OnSerialized(StreamingContext context)
        {
            // Pushes the current text into the dictionary, since the JSON itself carries only
            // HeaderId.
            HeaderText[m_headerId] = Text;
        }

        [OnDeserialized]
        internal void OnDeserialized(StreamingContext context)
        {
            UpdateText();
        }

        public override bool Load(bool printing)
        {
            base.Load(printing);

            // Only fills Text from the slot when the base load left it null, so text that is
            // already set is kept.
            if (Text == null)
                UpdateText();
            UpdateStatusText();
            return true;
        }

        [JsonIgnore]
        public override string Text
        {
            get => base.Text;
            set
            {
                base.Text = value;
                // Every assignment, including null, writes through to the slot, so elements with
                // the same HeaderId that read the same dictionary see the same text.
                HeaderText[m_headerId] = value;
            }
        }
    }

    public class PrintLogoTextElementViewModel : PrintHeaderTextElementViewModel
    {
        public PrintLogoTextElementViewModel() : base(2)
        {
            Name = PrintModuleResources.LogoHeaderText;
        }

        public override double? DefaultWidth
        {
            get
            {
                return 450;
            }
        }

        public override double? DefaultHeight
        {
            get
            {
                return 90;
            }
        }
    }
}
