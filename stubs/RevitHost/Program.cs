// Stands in for Revit, which these machines cannot have: opens the sample project (or, with
// --family, a family document), preselects the element ids given as arguments, reads
// FenraNex.addin from its own folder, creates the command it names and prints the Result.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class Program
    {
        [STAThread]
        public static int Main(string[] args)
        {
            UIApplication revit = SampleModel.Open(args.Contains("--family"));
            revit.ActiveUIDocument.Selection.SetElementIds(
                args.Where(a => a != "--family").Select(a => new ElementId(int.Parse(a))).ToList());

            string folder = Path.GetDirectoryName(typeof(Program).Assembly.Location);
            foreach (XElement addIn in XDocument.Load(Path.Combine(folder, "FenraNex.addin")).Root.Elements("AddIn"))
            {
                if ((string)addIn.Attribute("Type") != "Command")
                {
                    continue;
                }
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)addIn.Element("Assembly")));
                var command = (IExternalCommand)assembly.CreateInstance((string)addIn.Element("FullClassName"));
                string message = string.Empty;
                Result result = command.Execute(new ExternalCommandData { Application = revit }, ref message, new ElementSet());
                Console.WriteLine(result);
            }
            return 0;
        }
    }
}
