/*
 * Plain data types describing an application by index, GUID, name, manufacturer, launch file with
 * arguments and PNG image, plus its modules, each a GUID and a name.
 */
using System;
using System.Collections.Generic;

namespace Impedance.Titan
{
    public class ApplicationModule
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
    }

    public class Application
    {
        public int Index { get; set; }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string Manufacturer { get; set; }
       
        public string Filename { get; set; }

        public string Arguments { get; set; }

        public byte[] PngImage { get; set; }
          
        public IEnumerable<ApplicationModule> Modules { get; set; }
    }
}
