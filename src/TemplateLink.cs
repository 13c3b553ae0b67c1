/*
 * Pairs a link name with a source name and the index of the template that source belongs to, as
 * read from the native link structure.
 */
using System;

namespace NationalInstruments.MeasurementStudio.VisionAssistant
{
    public class TemplateLink
    {
        string _name;
        string _fromLinkName;
        int _fromLinkTemplateIndex;

        /// <summary>
        /// Both names must be non-empty and the index non-negative; Recipe passes the native index
        /// unchanged, so a negative native value throws here.
        /// </summary>
        public TemplateLink(string name, string fromLinkName, int fromLinkTemplateIndex)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            if (string.IsNullOrEmpty(fromLinkName))
            {
                throw new ArgumentException("fromLinkName");
            }
            if (fromLinkTemplateIndex < 0 || fromLinkTemplateIndex > int.MaxValue)
            {
                throw new ArgumentOutOfRangeException("fromLinkTemplateIndex");
            }

            _name = name;
            _fromLinkName = fromLinkName;
            _fromLinkTemplateIndex = fromLinkTemplateIndex;
        }

        public string Name
        {
            get { return _name; }
        }

        public string FromLinkName
        {
            get { return _fromLinkName; }
        }

        public int FromLinkTemplateIndex
        {
            get { return _fromLinkTemplateIndex; }
        }
    }
}
