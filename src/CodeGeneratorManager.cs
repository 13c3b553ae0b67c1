/*
 * Collects named values for one code-generation run and passes them to a template page run inside
 * an ASP.NET application host. Hosts are created once per template directory and kept in a static
 * table shared by every manager, so later runs from the same directory reuse them. Generate clears
 * the values afterwards, so AddToCache must be called again before the next run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web.Hosting;

namespace NationalInstruments.MeasurementStudio.VisionAssistant
{
    internal class CodeGeneratorManager
    {
        const string VirtualDirectory = "/";

        /// <summary>
        /// Keyed by the template's directory, which is also the host's physical path.
        /// </summary>
        static Dictionary<string, CodeGenerator> _applicationHosts = new Dictionary<string, CodeGenerator>();
        Dictionary<string, object> _cache = new Dictionary<string, object>();

        public CodeGeneratorManager()
        {
        }

        public void AddToCache(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
            {
                throw new ArgumentException("key");
            }

            // The first value added under a key wins; later adds of that key are ignored until
            // Generate clears the table.
            if (!_cache.ContainsKey(key))
            {
                _cache.Add(key, value);
            }
        }

        public string Generate(string templatePath)
        {
            if (!File.Exists(templatePath))
            {
                throw new FileNotFoundException("templatePath not found");
            }

            string result = string.Empty;

            CodeGenerator generator = null;
            string dir = Path.GetDirectoryName(templatePath);
            string filename = Path.GetFileName(templatePath);

            if (_applicationHosts.ContainsKey(dir))
            {
                generator = _applicationHosts[dir];
            }
            else
            {
                generator = ApplicationHost.CreateApplicationHost(typeof(CodeGenerator), VirtualDirectory, dir) as CodeGenerator;
                if (generator != null)
                {
                    _applicationHosts.Add(dir, generator);
                }
            }

            if (generator != null)
            {
                try
                {
                    result = generator.Execute(filename, _cache);
                }
                catch (AppDomainUnloadedException)
                {
                    // A cached host whose domain was unloaded is dropped and the call repeats,
                    // creating a fresh host for the directory; the values are still present
                    // because clearing comes after.
                    _applicationHosts.Remove(dir);
                    result = Generate(templatePath);
                }
            }

            // clear the dictionary for next code generation operation
            _cache.Clear();

            return result;
        }    
    }
}
