using System;

namespace Common.Config.Attributes
{
    /// <summary>
    /// Marks a setting that takes effect only after the program is restarted; its editor tells so.
    /// </summary>
    public class RestartRequiredAttribute : Attribute
    {
    }
}
