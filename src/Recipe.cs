/*
 * Turns a native code-generation recipe, reached through a raw pointer, into managed templates and
 * input and output parameters. The constructor walks the whole structure at once by casting the
 * pointer to mirror structs and copying each string and value. The raw pointer is kept as well, so
 * callers that read RecipePtr still depend on the native memory. Library lookup then reads the
 * first translated template.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Globalization;

namespace NationalInstruments.MeasurementStudio.VisionAssistant
{
    public class Recipe
    {
        Template[] _templates;
        Parameter[] _inParameters;
        Parameter[] _outParameters;
        IntPtr _recipePtr = IntPtr.Zero;

        /// <summary>
        /// These structs are read by casting pointers, so their field order and types must match
        /// the native layout exactly; the structSize fields are not read here.
        /// </summary>
        struct mxwCodeTemplateValue
        {
            public uint structSize;
            public IntPtr name;
            public IntPtr value;
        }

        struct mxwCodeTemplateLink
        {
            public uint structSize;
            public IntPtr linkFromName;
            public int linkFromTemplateIndex;
            public IntPtr linkToName;
        }

        struct mxwCodeTemplate
        {
            public uint structSize;
            public IntPtr libraryName;
            public IntPtr templateName;
            public IntPtr values;
            public IntPtr links;
            public uint numValues;
            public uint numLinks;
        }

        /// <summary>
        /// Top-level recipe: three pointers to arrays, each paired with its element count.
        /// </summary>
        struct mxwGenerateCodeRecipe
        {
            public uint structSize;
            public IntPtr templates;
            public IntPtr outputs;
            public IntPtr inputs;
            public uint templateCount;
            public uint outputCount;
            public uint inputCount;
        }

        struct mxwCodeTemplateParameter
        {
            public uint structSize;
            public IntPtr parameterName;
            public IntPtr linkName;
            public uint templateIndex;
        }

        public Recipe(IntPtr recipePtr)
        {
            if (recipePtr == IntPtr.Zero)
            {
                throw new ArgumentNullException("recipePtr");
            }

            _recipePtr = recipePtr;

            TranslateRecipe(recipePtr);
        }

        public IntPtr RecipePtr
        {
            get { return _recipePtr; }
        }

        public Template[] Templates
        {
            get { return _templates; }
        }

        public Parameter[] InParameters
        {
            get { return _inParameters; }
        }

        public Parameter[] OutParameters
        {
            get { return _outParameters; }
        }

        /// <summary>
        /// Keeps only the file name of the first template's library and places it under a fixed
        /// directory; with no templates the file name is empty, so the result is just the
        /// directory.
        /// </summary>
        public string GetLibrary2008()
        {
            string library = GetLibrary();
            string libraryFileName = Path.GetFileName(library);

            library = @"C:\Program Files\National Instruments\MAX\Assistants\IIOA\VS2008\" + libraryFileName;

            return library;
        }

        /// <summary>
        /// Library comes from the first template only; an empty recipe gives an empty string.
        /// </summary>
        public string GetLibrary()
        {
            string library = string.Empty;
            if (Templates.Length > 0)
            {
                library = Templates[0].Library;
            }
            return library;
        }

        unsafe void TranslateRecipe(IntPtr recipePtr)
        {
            if (recipePtr == IntPtr.Zero)
            {
                throw new ArgumentNullException("recipePtr");
            }

            // Each array pointer is indexed as a C array of its struct, so each count must match
            // its pointer; strings are read as null-terminated UTF-16.
            mxwGenerateCodeRecipe* recipe = (mxwGenerateCodeRecipe*)recipePtr.ToPointer();

            // translate each template structure
            _templates = new Template[recipe->templateCount];
            for (int i = 0; i < recipe->templateCount; i++)
            {
                // array of code templates
                mxwCodeTemplate template = ((mxwCodeTemplate*)(recipe->templates).ToPointer())[i];

                // array of template values
                TemplateValue[] values = new TemplateValue[template.numValues];
                for (int j = 0; j < template.numValues; j++)
                {
                    // convert each template value pointer to a template value structure
                    mxwCodeTemplateValue value = ((mxwCodeTemplateValue*)(template.values).ToPointer())[j];
                    string valueName = new string((char*)(value.name).ToPointer());
                    // The native VARIANT at value.value becomes a boxed managed object.
                    object obj = Marshal.GetObjectForNativeVariant(value.value);
                    // Unsigned 32-bit values become Int32; a value above 2147483647, such as
                    // 3000000000, makes Convert.ChangeType throw OverflowException.
                    if (obj is UInt32)
                    {
                        // change the UInt32 to Int32
                        obj = Convert.ChangeType(obj, TypeCode.Int32, CultureInfo.InvariantCulture);
                    }
                    values[j] = new TemplateValue(valueName, obj);
                }

                // array of template links
                TemplateLink[] links = new TemplateLink[template.numLinks];
                for (int j = 0; j < template.numLinks; j++)
                {
                    // convert each template link pointer to a template link structure
                    mxwCodeTemplateLink link = ((mxwCodeTemplateLink*)(template.links).ToPointer())[j];
                    string linkFromName = new string((char*)(link.linkFromName).ToPointer());
                    string linkName = new string((char*)(link.linkToName).ToPointer());
                    // Argument order differs from the native struct: the to-name becomes the
                    // link's Name and the from-name its FromLinkName.
                    links[j] = new TemplateLink(linkName, linkFromName, link.linkFromTemplateIndex);
                }

                string libraryName = new string((char*)(template.libraryName).ToPointer());
                // Template rejects an empty template name but accepts an empty library name.
                string templateName = new string((char*)(template.templateName).ToPointer());

                // create a new code template
                _templates[i] = new Template(libraryName, templateName, values, links);
            }

            _outParameters = new Parameter[recipe->outputCount];
            for (int i = 0; i < recipe->outputCount; i++)
            {
                // convert the output parameter pointer to an output paramater structure
                mxwCodeTemplateParameter outParam = ((mxwCodeTemplateParameter*)(recipe->outputs).ToPointer())[i];
                string parameterName = new string((char*)(outParam.parameterName).ToPointer());
                string linkName = new string((char*)(outParam.linkName).ToPointer());
                // Under default unchecked arithmetic the uint index 2147483648 becomes -2147483648
                // and Parameter throws ArgumentOutOfRangeException; empty names also throw, ending
                // the whole translation.
                _outParameters[i] = new Parameter(parameterName, linkName, (int)outParam.templateIndex);
            }

            _inParameters = new Parameter[recipe->inputCount];
            for (int i = 0; i < recipe->inputCount; i++)
            {
                // convert the input parameter pointer to an input parameter structure
                mxwCodeTemplateParameter inParam = ((mxwCodeTemplateParameter*)(recipe->inputs).ToPointer())[i];
                string parameterName = new string((char*)(inParam.parameterName).ToPointer());
                string linkName = new string((char*)(inParam.linkName).ToPointer());
                // Inputs are translated the same way as outputs, with the same limits.
                _inParameters[i] = new Parameter(parameterName, linkName, (int)inParam.templateIndex);
            }
        }
    }
}
