using Common.Interfaces.Setup;
using System.ComponentModel;
using Newtonsoft.Json;

namespace Common.Interfaces.Core.Common
{
    /// <summary>
    /// Each value is null when that condition was not measured.
    /// </summary>
    public interface IEnvironmentalConditions : INotifyPropertyChanged
    {
        /// <summary>
        /// Temperature, Pressure and Humidity are nullable so a partial measurement string can
        /// still be parsed.
        /// </summary>
        double? Temperature { get;set; }
        double? Pressure { get;set; }
        double? Humidity { get;set; }

        /// <summary>
        /// Parses the measurement string from ReSound checking the 
        /// environmental conditions and build up the environmental 
        /// conditions contained in this class.
        /// </summary>
        /// <param name="s"></param>
        void Parse(string s);


        /// <summary>
        /// Returns a measurement string for ReSound
        /// </summary>
        new string ToString();
    }
}
