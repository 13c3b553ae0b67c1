/*
 * Pairs a template setting's name with its value, as converted from a native VARIANT by Recipe.
 */
using System;

namespace NationalInstruments.MeasurementStudio.VisionAssistant
{
    public class TemplateValue
    {
        string _name;
        object _value;

        /// <summary>
        /// Only the name is checked; the value may be null.
        /// </summary>
        public TemplateValue(string name, object value)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentException("name");
            }
            _name = name;
            _value = value;
        }

        public string Name
        {
            get { return _name; }
        }

        public object Value
        {
            get { return _value; }
        }
    }
}
