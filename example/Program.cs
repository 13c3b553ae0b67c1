using System;
using System.IO;
using NationalInstruments.MeasurementStudio.VisionAssistant;

namespace Example
{
    /// <summary>
    /// Stands in for the native host program: lays the example recipe out in native memory, has
    /// the generator write OUTPUT-FILE from the template page and prints what was written.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: Example OUTPUT-FILE NAMESPACE [TEMPLATE-PAGE]");
                return 1;
            }

            string page = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates", "CSharp.aspx");
            try
            {
                IntPtr recipe = new NativeRecipe().LayExample(Path.GetFullPath(page));
                CodeGenerator.Generate(recipe.ToInt32(), args[0], args[1], false, 4, false, "1.0");
                Console.Write(File.ReadAllText(args[0]));
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
