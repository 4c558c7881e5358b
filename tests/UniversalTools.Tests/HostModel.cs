using System;
using System.IO;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UniversalTools.Tests
{
    /// <summary>
    /// Plays Revit's part for the tests: a small model in the stand-in, commands run through
    /// IExternalCommand.Execute, and what the command shows (TaskDialogs write to standard output).
    /// </summary>
    public class HostModel
    {
        public HostModel(string pathName = "", bool isFamilyDocument = false)
        {
            var application = new Application { SharedParametersFilename = Path.GetTempFileName() };
            Doc = new Document(pathName, isFamilyDocument, application);
            UIApp = new UIApplication(application, Doc);
        }

        public Document Doc { get; }

        public UIApplication UIApp { get; }

        /// <summary>Everything the last Run wrote to standard output.</summary>
        public string Shown { get; private set; }

        public FamilyInstance AddInstance(BuiltInCategory category, string typeName)
        {
            var family = Doc.AddElement(new Family(category, typeName + " family"));
            var symbol = Doc.AddElement(new FamilySymbol(family, typeName));
            return Doc.AddElement(new FamilyInstance(symbol));
        }

        public Result Run(IExternalCommand command)
        {
            var output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                string message = "";
                return command.Execute(new ExternalCommandData(UIApp), ref message, new ElementSet());
            }
            finally
            {
                Console.SetOut(console);
                Shown = output.ToString();
            }
        }
    }
}
