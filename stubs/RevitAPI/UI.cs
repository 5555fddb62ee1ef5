// A plain stand-in for the user interface part of the Revit API (RevitAPIUI.dll, AdWindows.dll), written from this
// add-in's calls: it is not Revit. No window: a dialog prints, a ribbon is a list. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class OperationCanceledException : Exception
    {
        public OperationCanceledException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        ICollection<ElementId> ids = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => ids.ToList();
        public void SetElementIds(ICollection<ElementId> elementIds) => ids = elementIds.ToList();
    }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed, Cancelled }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument) { ActiveUIDocument = activeUIDocument; }
        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; }
        public Document Document { get; }
        public View ActiveView { get => Document.ActiveView; set => Document.ActiveView = value; }
        public Autodesk.Revit.UI.Selection.Selection Selection { get; } = new Autodesk.Revit.UI.Selection.Selection();

        /// <summary>Stands for a user who presses Esc at once: nothing is placed.</summary>
        public void PromptForFamilyInstancePlacement(FamilySymbol familySymbol)
        {
            if (Document.OpenTransaction != null) throw new InvalidOperationException("Placement is not allowed while a transaction is open.");
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }
    }

    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction) => Console.WriteLine("[" + title + "]\n" + mainInstruction);
    }

    public class UIControlledApplication
    {
        readonly Dictionary<string, List<RibbonPanel>> panels = new Dictionary<string, List<RibbonPanel>>();

        /// <summary>A new session starts on an empty ribbon.</summary>
        public UIControlledApplication() { Autodesk.Windows.ComponentManager.Ribbon.Tabs.Clear(); }

        public void CreateRibbonTab(string tabName)
        {
            if (panels.ContainsKey(tabName)) throw new ArgumentException("A tab named " + tabName + " exists already.");
            panels[tabName] = new List<RibbonPanel>();
            Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(new Autodesk.Windows.RibbonTab { Title = tabName });
        }
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!panels.ContainsKey(tabName)) throw new ArgumentException("There is no tab named " + tabName + ".");
            if (panels[tabName].Any(p => p.Name == panelName)) throw new ArgumentException("A panel named " + panelName + " exists already.");
            RibbonPanel panel = new RibbonPanel(panelName);
            panels[tabName].Add(panel);
            return panel;
        }
        public List<RibbonPanel> GetRibbonPanels(string tabName) => panels[tabName].ToList();
    }

    public class RibbonPanel
    {
        readonly List<PushButtonData> items = new List<PushButtonData>();

        internal RibbonPanel(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// AddItem returns nothing in this stub; Revit's RibbonPanel.AddItem returns the RibbonItem
        /// it creates, which callers can use to change the button later.
        /// </summary>
        public void AddItem(PushButtonData itemData) => items.Add(itemData);
    }

    public class PushButtonData
    {
        readonly string name, text, assemblyName, className;
        object largeImage;   // not typed ImageSource, so that the class loads where WPF does not (Mono)

        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            // The four constructor values are kept only in private fields here; Revit's
            // PushButtonData exposes them as Name, Text, AssemblyName and ClassName properties.
            this.name = name; this.text = text; this.assemblyName = assemblyName; this.className = className;
        }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource LargeImage { get => (ImageSource)largeImage; set => largeImage = value; }
    }
}

namespace Autodesk.Windows
{
    public static class ComponentManager
    {
        public static RibbonControl Ribbon { get; } = new RibbonControl();
    }

    public class RibbonControl
    {
        public List<RibbonTab> Tabs { get; } = new List<RibbonTab>();
    }

    public class RibbonTab
    {
        public string Title { get; set; }
        public bool IsVisible { get; set; } = true;
    }
}
