/*
 * Declares an internal store of access levels, nested by class name and then property name, with
 * members to read, change and persist them.
 */
using System.Xml.Serialization;
using Localization.Suite;
using Common.SuiteTools;
using System.Windows;
using Seldavex.MvvmTools.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Common.Config.Attributes;
using Common.Interfaces.Enums;
using Common.Interfaces.Setup;
using System.Windows.Controls;

namespace Common.Config
{
    /// <summary>
    /// ISettingsAccessLevelManager
    /// </summary>
    interface ISettingsAccessLevelManager
    {
        /// <summary>
        /// AccessLevels
        /// </summary>
        Dictionary<string, Dictionary<string,AccessLevel>> AccessLevels { get; }
        /// <summary>
        /// The default level is nullable, so a caller may pass none.
        /// </summary>
        AccessLevel GetAccessLevel(string className, string propertyName, AccessLevel? defaultAccessLevel = null);
        void SetAccessLevel(string className, string propertyName, AccessLevel accesslevel);
        void Save();               
    }
}
