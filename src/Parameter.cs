/*
 * Holds one recipe input or output: its name, the link name it connects to, and the index of the
 * template that link belongs to, checked once in the constructor and read-only afterwards.
 */
using System;

namespace NationalInstruments.MeasurementStudio.VisionAssistant
{
    public class Parameter
    {
        string _name;
        string _linkName;
        int _linkTemplateIndex;

        /// <summary>
        /// Both names must be non-empty and the index non-negative, or the constructor throws.
        /// </summary>
        public Parameter(string name, string linkName, int linkTemplateIndex)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            if (string.IsNullOrEmpty(linkName))
            {
                throw new ArgumentException("linkName");
            }
            if (linkTemplateIndex < 0 || linkTemplateIndex > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("linkTemplateIndex");
            }

            _name = name;
            _linkName = linkName;
            _linkTemplateIndex = linkTemplateIndex;
        }

        public string Name
        {
            get { return _name; }
        }

        public string LinkName
        {
            get { return _linkName; }
        }

        public int LinkTemplateIndex
        {
            get { return _linkTemplateIndex; }
        }
    }
}
