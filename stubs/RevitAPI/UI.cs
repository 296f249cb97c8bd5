// Stand-in for the Revit API (UI, application, command attributes): a plain replacement written
// from FenraNex's calls, since Revit cannot run on these machines.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData
    {
        public UIApplication Application { get; set; }
    }

    public class UIApplication
    {
        public UIApplication(ApplicationServices.Application application, UIDocument activeUIDocument)
        {
            Application = application; ActiveUIDocument = activeUIDocument;
        }
        public ApplicationServices.Application Application { get; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }

    public static class TaskDialog
    {
        /// <summary>Shows the text in a message box.</summary>
        public static void Show(string title, string mainInstruction)
        {
            // Returns nothing here, unlike Revit's TaskDialog.Show, which returns a
            // TaskDialogResult; the text goes to a Windows Forms message box, with the title as
            // its caption.
            System.Windows.Forms.MessageBox.Show(mainInstruction, title);
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> _ids = new List<ElementId>();
        public ICollection<ElementId> GetElementIds() { return new List<ElementId>(_ids); }
        public void SetElementIds(ICollection<ElementId> ids) { _ids = new List<ElementId>(ids); }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        /// <summary>The open documents.</summary>
        public List<Document> Documents { get; } = new List<Document>();
        public Creation.Application Create { get; } = new Creation.Application();
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public Options NewGeometryOptions() { return new Options(); }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}
