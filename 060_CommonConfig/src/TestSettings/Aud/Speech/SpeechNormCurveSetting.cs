/*
 * Holds one named set of speech norm curves, with a language, a zero level and a list of point
 * lists. It is loaded from a JSON file when constructed with a path and written out through Save.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using Common.SuiteTools;

using JetBrains.Annotations;

using Microsoft.Win32;

using Newtonsoft.Json;

namespace Common.Config.TestSettings.Aud.Speech
{
    public class SpeechNormCurveSetting
    {
        private readonly string m_filepath;
        private string m_name;
        private string m_language;
        private double m_zeroLevel;
        private List<List<Point>> m_curves = new List<List<Point>>();

        public SpeechNormCurveSetting([CanBeNull] string filepath)
        {
            m_filepath = filepath;
            if (null != m_filepath)
            {
                // With a null path nothing is loaded, and Curves stays an empty list.
                JsonTools.Load(this, m_filepath);
            }
        }


        public string FileName
        {
            get { return Path.GetFileName(m_filepath); }
        }

        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }


        public string Language
        {
            get { return m_language; }
            set { m_language = value; }
        }

        public double ZeroLevel
        {
            get { return m_zeroLevel; }
            set { m_zeroLevel = value; }
        }

        public List<List<Point>> Curves
        {
            get { return m_curves; }
            set { m_curves = value; }
        }

        public override string ToString()
        {
            return m_name;
        }

        public void Save(string path)
        {
            // Writes to the given path only when there is at least one curve and the instance was
            // created from a file; the stored m_filepath is not itself the target.
            if (m_curves.Any() && m_filepath != null)
            {
                JsonTools.Save(this, path);
            }
        }
    }
}
