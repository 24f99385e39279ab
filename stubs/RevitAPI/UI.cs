// Stand-in for Revit's API (Autodesk.Revit.UI, RevitAPIUI.dll): Revit is the host and cannot be had here.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Ribbon, command and selection types that the host and the add-in share; Result has only
    /// Succeeded here, whereas Revit's also has Failed and Cancelled.
    /// </summary>
    public enum Result
    {
        Succeeded = 0
    }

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
        public ExternalCommandData(UIApplication application)
        {
            Application = application;
        }

        public UIApplication Application { get; }
    }

    public class UIApplication
    {
        public UIApplication(UIDocument activeUIDocument)
        {
            ActiveUIDocument = activeUIDocument;
        }

        public UIDocument ActiveUIDocument { get; }
    }

    public class UIDocument
    {
        public UIDocument(Document document)
        {
            Document = document;
        }

        public Document Document { get; }
        public Selection.Selection Selection { get; } = new Selection.Selection();
    }

    /// <summary>
    /// What an add-in gets at start-up: it keeps the ribbon tabs and panels it is asked for.
    /// </summary>
    public class UIControlledApplication
    {
        private readonly Dictionary<string, List<RibbonPanel>> tabs = new Dictionary<string, List<RibbonPanel>>();

        /// <summary>
        /// The tabs created so far, in order (the host reads them to show the ribbon).
        /// </summary>
        public IList<string> RibbonTabNames { get; } = new List<string>();

        public void CreateRibbonTab(string tabName)
        {
            if (tabs.ContainsKey(tabName))
            {
                throw new ArgumentException("The ribbon tab " + tabName + " already exists.");
            }
            tabs[tabName] = new List<RibbonPanel>();
            RibbonTabNames.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            if (!tabs.TryGetValue(tabName, out List<RibbonPanel> panels))
            {
                throw new ArgumentException("The ribbon tab " + tabName + " does not exist.");
            }
            if (panels.Any(panel => panel.Name == panelName))
            {
                throw new ArgumentException("The panel " + panelName + " already exists in " + tabName + ".");
            }
            RibbonPanel created = new RibbonPanel(panelName);
            panels.Add(created);
            return created;
        }

        public List<RibbonPanel> GetRibbonPanels(string tabName) => tabs[tabName].ToList();
    }

    public class RibbonPanel
    {
        private readonly List<PushButtonData> items = new List<PushButtonData>();

        internal RibbonPanel(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public void AddItem(PushButtonData itemData) => items.Add(itemData);

        public IList<PushButtonData> GetItems() => items.ToList();
    }

    /// <summary>
    /// A button that runs the command class ClassName from the assembly at AssemblyName.
    /// </summary>
    public class PushButtonData
    {
        /// <summary>
        /// The name argument is dropped here, so a button keeps no Name, unlike Revit's
        /// PushButtonData, which keeps it as the button's internal name.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Text = text;
            AssemblyName = assemblyName;
            ClassName = className;
        }

        public string Text { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public System.Windows.Media.ImageSource LargeImage { get; set; }
    }

    /// <summary>
    /// The host's dialog: here it prints its title and text to standard output.
    /// </summary>
    public class TaskDialog
    {
        public TaskDialog(string title)
        {
            Title = title;
        }

        public string Title { get; }
        public string MainContent { get; set; }

        public void Show() => Show(Title, MainContent);

        /// <summary>
        /// Returns nothing here, whereas Revit's Show returns a TaskDialogResult; the instance Show
        /// passes MainContent in as the main instruction.
        /// </summary>
        public static void Show(string title, string mainInstruction)
        {
            Console.WriteLine("[TaskDialog] " + title);
            Console.WriteLine(mainInstruction);
        }
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public class Selection
    {
        private List<ElementId> elementIds = new List<ElementId>();

        public ICollection<ElementId> GetElementIds() => elementIds.ToList();

        public void SetElementIds(ICollection<ElementId> elementIds) => this.elementIds = elementIds.ToList();
    }
}
