using System;
using System.Collections.Generic;
using System.Text;
using System.Web.Hosting;
using System.IO;
using System.Web;
using System.Collections;
using System.Net;

namespace NationalInstruments.MeasurementStudio.VisionAssistant
{
    /// <summary>
    /// Runs inside each hosted application domain and is called across the domain boundary, so it
    /// must derive from MarshalByRefObject; the static Generate entry point runs in the caller's
    /// domain.
    /// </summary>
    public class CodeGenerator : MarshalByRefObject
    {
        const string InputFilePathCacheKey = "InputFilePath";
        const string NamespaceNameCacheKey = "NamespaceName";
        const string ClassNameCacheKey = "ClassName";
        const string FileNameCacheKey = "FileName";
        const string ArgumentsCacheKey = "Arguments";
        const string InsertTabsCacheKey = "InsertTabs";
        const string TabSizeCacheKey = "TabSize";
        const string IsEvalOrBetaCacheKey = "IsEvalOrBeta";
        const string RuntimeVersionCacheKey = "RuntimeVersion";
        const string IsMaxTaskCacheKey = "IsMaxTask";
        const string MaxTaskNameCacheKey = "MaxTaskName";
        const string ExampleCodeRecipeCacheKey = "ExampleCodeRecipe";

        public CodeGenerator() { }

        // when this marshaled object is passed to another application domain,
        // this ensures that it remains active the entire time the application domain is active.
        // this object can be unloaded when the application domain is unloaded.
        public override object InitializeLifetimeService()
        {
            // lease is valid for duration of application domain
            return null;
        }

        /// <summary>
        /// Renders one template page with the given cache items and returns the text with leading
        /// whitespace removed, so blank lines the page emits before its first output are dropped.
        /// </summary>
        public string Execute(string templateFile, Dictionary<string, object> cache)
        {
            if (string.IsNullOrEmpty(templateFile))
            {
                throw new ArgumentException("templateFile");
            }

            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            string result = string.Empty;
            using (StringWriter writer = new StringWriter())
            {
                GenerateCode(templateFile, cache, writer);
                result = writer.ToString().TrimStart();
            }

            return result;
        }

        void GenerateCode(string templateFile, Dictionary<string, object> cache, TextWriter writer)
        {
            if (string.IsNullOrEmpty(templateFile))
            {
                throw new ArgumentException("templateFile");
            }

            if (cache == null)
            {
                throw new ArgumentNullException("cache");
            }

            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }

            // HttpRuntime.Cache.Add does not replace an existing key, so a value left from an
            // earlier run in the same host domain is removed first.
            foreach (string key in cache.Keys)
            {
                HttpRuntime.Cache.Remove(key);
                // Items are marked NotRemovable with no expiry so the page can still read them
                // while it runs.
                HttpRuntime.Cache.Add(key, cache[key], null, System.Web.Caching.Cache.NoAbsoluteExpiration, System.Web.Caching.Cache.NoSlidingExpiration, System.Web.Caching.CacheItemPriority.NotRemovable, null);
            }

            // The template file name is resolved against the host's physical directory; page
            // output goes straight into the writer, and a page that fails is not taken for code.
            TemplateRequest request = new TemplateRequest(templateFile, writer);
            HttpRuntime.ProcessRequest(request);
            if (request.Status != (int)HttpStatusCode.OK)
            {
                throw new InvalidOperationException(templateFile + " failed with status " + request.Status);
            }
        }

        /// <summary>
        /// Keeps the status that ASP.NET sends for the page, which writes its error page into the
        /// same writer as its code.
        /// </summary>
        class TemplateRequest : SimpleWorkerRequest
        {
            int _status;

            public TemplateRequest(string page, TextWriter output) : base(page, string.Empty, output) { }

            public int Status
            {
                get { return _status; }
            }

            public override void SendStatus(int statusCode, string statusDescription)
            {
                _status = statusCode;
                base.SendStatus(statusCode, statusDescription);
            }
        }

        /// <summary>
        /// The ptr argument carries the native address of the recipe as a 32-bit integer and must
        /// stay valid until the method returns, because the recipe is read from it and the same
        /// address is handed to the page as the Arguments item.
        /// </summary>
        public static void Generate(int ptr, string outputFilePath, string defaultNamespace, bool insertTabs, short tabSize, bool isEvalOrBeta, string version)
        {
            // pointer to the structure containing code generation recipe
            IntPtr recipePtr = new IntPtr(ptr);

            // namespace, class name, and file name
            string fileName = Path.GetFileNameWithoutExtension(outputFilePath);
            // Spaces become underscores and a leading non-letter gets a "C" prefix, so "3 Step"
            // becomes "C3_Step"; an output file name with no characters before its extension makes
            // className[0] throw.
            string className = fileName.Replace(" ", "_");
            if (!char.IsLetter(className[0]))
            {
                className = "C" + className;
            }

            // The recipe is translated before anything else, so a malformed recipe fails before
            // any host is created or file is written.
            Recipe recipe = new Recipe(recipePtr);

            // get the library name
            // NOTE: currently, all snippets come from one library; however, this could change
            string library = recipe.GetLibrary();

            // create a generator manager
            CodeGeneratorManager generatorManager = new CodeGeneratorManager();

            // add cache items to be used by ASP.NET page
            generatorManager.AddToCache(InputFilePathCacheKey, outputFilePath);
            generatorManager.AddToCache(NamespaceNameCacheKey, defaultNamespace);
            generatorManager.AddToCache(ClassNameCacheKey, className);
            generatorManager.AddToCache(FileNameCacheKey, fileName);
            // The page receives the raw pointer rather than the translated Recipe, so the page
            // reads the native memory itself.
            generatorManager.AddToCache(ArgumentsCacheKey, recipe.RecipePtr);
            generatorManager.AddToCache(InsertTabsCacheKey, insertTabs);
            generatorManager.AddToCache(TabSizeCacheKey, tabSize);
            generatorManager.AddToCache(IsEvalOrBetaCacheKey, isEvalOrBeta);
            generatorManager.AddToCache(RuntimeVersionCacheKey, version);
            // These runs never produce a max task, so the flag is false and the name is empty.
            generatorManager.AddToCache(IsMaxTaskCacheKey, false);
            generatorManager.AddToCache(MaxTaskNameCacheKey, string.Empty);
            generatorManager.AddToCache(ExampleCodeRecipeCacheKey, new Hashtable());

            // generate the code
            string outputCode = generatorManager.Generate(library);

            // write the file
            File.WriteAllBytes(outputFilePath, Encoding.Default.GetBytes(outputCode));
        }
    }
}
