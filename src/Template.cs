/*
 * Groups one code template from the recipe: its library path, its name, and the values and links
 * passed to it.
 */
using System;

namespace NationalInstruments.MeasurementStudio.VisionAssistant
{
    public class Template
    {
        string _library;
        string _name;
        TemplateValue[] _values;
        TemplateLink[] _links;

        /// <summary>
        /// Library may be empty but not null; name must be non-empty; either array may be empty but
        /// not null. Arrays are stored as given, not copied, so the getters return the same
        /// instances and changes made through them show here.
        /// </summary>
        public Template(string library, string name, TemplateValue[] values, TemplateLink[] links)
        {
            if (library == null)
            {
                throw new ArgumentNullException("library");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            if (values == null)
            {
                throw new ArgumentNullException("values");
            }
            if (links == null)
            {
                throw new ArgumentNullException("links");
            }

            _library = library;
            _name = name;
            _values = values;
            _links = links;
        }

        public string Library
        {
            get { return _library; }
        }

        public string Name
        {
            get { return _name; }
        }

        public TemplateValue[] Values
        {
            get { return _values; }
        }

        public TemplateLink[] Links
        {
            get { return _links; }
        }
    }
}
