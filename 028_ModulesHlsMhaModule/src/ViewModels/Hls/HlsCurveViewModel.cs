using System.Linq;
using Common.Config.TestSettings.Aud.ToneAudiometry;
using Common.Data.Aud.Audiometry;
using Common.Interfaces.Core.Aud;
using Common.Localization.Properties;
using Seldavex.MvvmTools.Collections;
using Seldavex.MvvmTools.Collections.Interfaces;
using Seldavex.MvvmTools.Helpers.Implementations;

namespace Modules.HlsMhaModule.ViewModels.Hls
{
    /// <summary>
    /// Gains of one or two ears as reference for HLS
    /// </summary>
    internal class HlsCurveViewModel : PropertyChangeHelper
    {
        /// <summary> Name of the gain curve </summary>
        private readonly string m_name;

        /// <summary> Whether this gain curve is readonly </summary>
        private readonly bool m_isReadOnly;

        /// <summary> The curves </summary>
        private readonly IObservableCollection<AudiometryCurveData> m_curves = new ObservableCollection<AudiometryCurveData>();

        /// <summary> Initializes a new instance of the <see cref="HlsCurveViewModel"/> class. </summary>
        /// <param name="curveData">   The audiometry curve data </param>
        public HlsCurveViewModel( AudiometryCurveData curveData )
        {
            // Without curve data the instance is an editable custom curve with the localized name
            // and no initial curves.
            if( curveData == null )
            {
                m_name = Resources.Custom;
                return;
            }

            Curves.Add( curveData );

            m_name = curveData.TransducerData?.Transducer?.LocalName;
            m_isReadOnly = true;
        }

        /// <summary> Sets the curve. </summary>
        /// <param name="dataCurve">   The data curve. </param>
        public void SetCurve( AudiometryCurveData dataCurve )
        {
            // If any old curves for the current ear exists, remove them
            AudiometryCurveData oldCurveDataCurEar = m_curves.FirstOrDefault( n => n.Earside == dataCurve.Earside );

            if( oldCurveDataCurEar != null )
            {
                m_curves.Remove( oldCurveDataCurEar );
            }

            // Add the new curve for the specified ear
            m_curves.Add( dataCurve );
        }

        /// <summary> Gets the name. </summary>
        /// <value> The name. </value>
        public string Name => m_name;

        /// <summary> Gets the transducer. </summary>
        public ITransducer Transducer => Curves.FirstOrDefault()?.TransducerData?.Transducer;

        /// <summary> Gets a value indicating whether this instance is read only. </summary>
        public bool IsReadOnly => m_isReadOnly;

        /// <summary> Gets the curves. </summary>
        /// <value> The curves. </value>
        public IObservableCollection<AudiometryCurveData> Curves => m_curves;
    }
}
