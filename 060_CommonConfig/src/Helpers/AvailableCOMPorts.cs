/*
 * Lists the machine's serial ports as selectable values, either as bare port names or, where WMI
 * knows the port, as its descriptive caption. Values builds the list on first read and caches it,
 * so ports added later are not seen by the same instance. Find and Contains match a requested name
 * against that list. By default they match loosely through GetUncName, so a caption and a bare
 * name for the same port compare equal.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO.Ports;
using System.Management;
using Common.Config.Attributes;

namespace Common.Config.Helpers
{
    /// <summary>
    /// AvailableCOMPorts
    /// </summary>
    public class AvailableCOMPorts : IAvailableValues
    {
        /// <summary>
        /// m_values
        /// </summary>
        protected List<object> m_values;

        /// <summary>
        /// Set at construction; the parameterless constructor leaves it false, so captions are
        /// used.
        /// </summary>
        private readonly bool m_shortNames;

        /// <summary>
        /// AvailableCOMPorts
        /// </summary>
        public AvailableCOMPorts()
        {
        }

        /// <summary>
        /// AvailableCOMPorts
        /// </summary>
        /// <param name="shortNames"></param>
        public AvailableCOMPorts(bool shortNames)
        {
            this.m_shortNames = shortNames;
        }

        /// <summary>
        /// GetValues
        /// </summary>
        /// <param name="shortNames"></param>
        public List<object> GetValues(bool shortNames)
        {
            int i;
            string[] names = null;
            try
            {
                names = SerialPort.GetPortNames();
                // No ports gives null rather than an empty list, and so does any exception while
                // reading the names.
                if (names == null || names.Length == 0) return null;
                // Names are sorted as text, so COM10 comes before COM2.
                Array.Sort(names);
                if (shortNames)
                    return (null == names ? null : (from string item in names select (object)item).ToList());
            }
            catch
            {
                return null;
            }

            try
            {
                // Caption lookup is best effort. A failing query leaves all the bare names, and a
                // failure for one port leaves only that name unchanged.
                using (var searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
                {
                    IEnumerable<ManagementBaseObject> portnames = (null == searcher ? null :(from ManagementBaseObject item in searcher.Get() select item));
                    if (portnames != null)
                    {
                        for (i = 0; i < names.Length; i++)
                        {
                            try
                            {
                                // A port is matched when its WMI DeviceID equals the bare name;
                                // ports WMI does not list keep their bare name.
                                var obj = (from ManagementBaseObject p in portnames where p["DeviceID"].ToString() == names[i] select p).FirstOrDefault();
                                if (obj != null)
                                {
                                    names[i] = obj["Caption"].ToString();
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return(null == names ? null : (from string item in names select (object) item).ToList());
        }

        /// <summary>
        /// Values
        /// </summary>
        public virtual List<object> Values => m_values ?? (m_values = GetValues(m_shortNames));

        /// <summary>
        /// GetUncName
        /// </summary>
        /// <param name="portName"></param>
        /// <returns></returns>
        public string GetUncName(String portName)
        {
            if (portName == null)
                return null;
            // Takes the text inside the first parentheses when there is any. "USB Serial Port
            // (COM3)" and "COM3" both give @"\\.\COM3".
            var names = portName.Split(new[] { '(', ')' });
            portName = names[names.Length > 1 ? 1 : 0];
            // Empty text inside the parentheses, as in "Port ()", gives null.
            if (String.IsNullOrEmpty(portName))
                return null;
            // A name already starting with a backslash is kept as it is, so a full device path
            // passes through unchanged.
            if (portName[0] != '\\')
                portName = @"\\.\" + portName;
            return portName;
        }

        /// <summary>
        /// Find
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="strict"></param>
        /// <returns></returns>
        public String Find(String portName, bool strict = false)
        {
            if (string.IsNullOrEmpty(portName) || Values == null || Values.Count == 0) return null;
            // Strict mode compares the whole text, ignoring case, so "COM3" does not match a
            // caption such as "USB Serial Port (COM3)".
            if (strict)
                return Values.FirstOrDefault(o => portName.Equals(o as string, StringComparison.InvariantCultureIgnoreCase)) as string;
            string cleanName = GetUncName(portName);
            // Loose mode compares device paths, so "COM3" finds "USB Serial Port (COM3)" and
            // returns the caption as it is listed.
            return Values.Select(value => value as string).Where(tempValue => GetUncName(tempValue).Equals(cleanName, StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
        }

        /// <summary>
        /// Contains
        /// </summary>
        /// <param name="portName"></param>
        /// <param name="strict"></param>
        /// <returns></returns>
        public bool Contains(String portName, bool strict = false)
        {
            // Follows Find's matching rules, so strict and loose modes can give different answers
            // for the same name.
            return Find(portName, strict) != null;
        }
    }
}
