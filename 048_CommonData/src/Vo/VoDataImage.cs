/*
 * Holds one otoscopy image with its type, ear side, label, description, selection flag, creation
 * time and an AIResponse text. SetBitmap encodes a Bitmap into Image using DefaultImageFormat and
 * a quality from settings, and GetBitmap decodes the stored bytes back.
 */
using System.Drawing.Imaging;
using System.Drawing;
using System;
using Common.Data.Helpers;
using Common.Interfaces.Enums;
using Common.SuiteTools;
using Seldavex.MvvmTools.Helpers.Implementations;
using Newtonsoft.Json;
using CloneIgnoreAttribute = Seldavex.MvvmTools.Helpers.Implementations.CloneIgnoreAttribute;
using Common.Config.TestSettings.Vo;

namespace Common.Data.Vo
{
    public class VoDataImage : ObservableData
    {
        private VoDataType m_voType = VoDataType.InsideEar;
        private Earside m_earside;
        /// <summary>
        /// Local time, unlike the UTC times used elsewhere.
        /// </summary>
        private DateTime m_created = DateTime.Now;
        private string m_label;
        private string m_description;
        private byte[] m_image = null;
        private bool m_isSelected;
        private string m_aiResponse;

        /// <summary>
        /// Public, static and writable: ImageFormat reads it on every call, so changing it switches
        /// the encoding of every instance from the next SetBitmap, while bytes already stored keep
        /// their format.
        /// </summary>
        public static ImageFormat DefaultImageFormat = ImageFormat.Jpeg;

        public VoDataType VOType
        {
            get { return m_voType; }
            set { SetProperty(value, ref m_voType); }
        }

        public Earside Earside
        {
            get { return m_earside; }
            set { SetProperty(value, ref m_earside); }
        }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Label
        {
            get { return m_label; }
            set { SetProperty(value, ref m_label); }
        }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Description
        {
            get { return m_description; }
            set { SetProperty(value, ref m_description); }
        }

        public byte[] Image
        {
            get { return m_image; }
            set { SetProperty(value, ref m_image); }
        }

        [JsonIgnore]
        public ImageFormat ImageFormat
        {
            get { return DefaultImageFormat; }
        }

        public void SetBitmap(Bitmap bitmap)
        {
            // Uses the settings' JpeqQuality, or 85 when no VoSettings is found, and a null bitmap
            // clears the bytes; it writes the field directly, bypassing the Image setter.
            m_image = bitmap != null ? BitmapHelper.BitmapToBytes(bitmap, ImageFormat, SuiteProps.GetSetting<VoSettings>()?.JpeqQuality ?? 85) : null;
        }

        public Bitmap GetBitmap()
        {
            return BitmapHelper.BytesToBitmap(m_image);
        }

        [JsonIgnore]
        [CloneIgnore]
        public override bool HasData
        {
            get { return base.HasData && m_image != null; }
        }
        
        public DateTime Created
        {
            get { return m_created; }
            set { SetProperty(value, ref m_created); }
        }

        /// <summary>
        /// Not written to JSON, though Clone copies it.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get { return m_isSelected; }
            set { SetProperty(value, ref m_isSelected); }
        }
        
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AIResponse
        {
            get { return m_aiResponse; }
            set { SetProperty(value, ref m_aiResponse); }
        }

        public override object Clone()
        {
            // Copies fields directly, bypassing the setters, and copies the image array so the
            // clone's bytes are independent of the source.
            var data = new VoDataImage
            {
                m_voType = m_voType,
                m_earside = m_earside,
                m_label = m_label,
                m_description = m_description,
                m_isSelected = m_isSelected,
                m_created = m_created,
                m_image = (byte[])m_image?.Clone(),
                m_aiResponse = m_aiResponse
            };

            return data;
        }
    }
}
