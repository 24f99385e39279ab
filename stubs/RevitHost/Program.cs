// Host example: plays Revit's part for the add-in, here where Revit cannot be had. It reads a .addin
// manifest as Revit does, starts its Application entries, opens a small sample model, runs the command
// named on its command line and lists what the model holds afterwards.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>
    /// Loads each Application entry of the manifest by reflection and calls OnStartup on one shared
    /// UIControlledApplication, then collects command classes from the manifest and from the ribbon
    /// buttons. It runs one command against the sample model, lists the model and calls OnShutdown
    /// on the applications that started.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RevitHost.exe <manifest.addin> <command class>");
                return 2;
            }
            string manifestPath = Path.GetFullPath(args[0]);
            UIControlledApplication application = new UIControlledApplication();
            List<IExternalApplication> started = new List<IExternalApplication>();
            // Commands by full class name, with the assembly that holds them.
            Dictionary<string, string> commands = new Dictionary<string, string>();

            foreach (XElement addIn in XDocument.Load(manifestPath).Root.Elements("AddIn"))
            {
                string assemblyPath = Path.Combine(Path.GetDirectoryName(manifestPath), addIn.Element("Assembly").Value.Replace('\\', Path.DirectorySeparatorChar));
                string className = addIn.Element("FullClassName").Value;
                if ((string)addIn.Attribute("Type") != "Application")
                {
                    commands[className] = assemblyPath;
                    continue;
                }
                try
                {
                    IExternalApplication external = (IExternalApplication)Assembly.LoadFrom(assemblyPath).CreateInstance(className);
                    Console.WriteLine(className + ".OnStartup: " + external.OnStartup(application));
                    started.Add(external);
                }
                catch (Exception e)
                {
                    Report(className + " could not start", e);
                }
            }
            if (application.RibbonTabNames.Count > 0)
            {
                ShowRibbon(application, commands);
            }

            string name = args[1];
            // Revit starts a command from its button; here the command-line name picks the first
            // class that equals it or ends in "." plus it, so "Count" matches "Tools.Count".
            string command = commands.Keys.FirstOrDefault(full => full == name || full.EndsWith("." + name));
            if (command == null)
            {
                Console.Error.WriteLine("No command " + name + "; the add-in has: " + string.Join(", ", commands.Keys));
                return 1;
            }

            Document document = SampleModel.Create(out ICollection<ElementId> selection);
            UIDocument active = new UIDocument(document);
            active.Selection.SetElementIds(selection);
            Console.WriteLine("Running " + command);
            try
            {
                IExternalCommand external = (IExternalCommand)Assembly.LoadFrom(commands[command]).CreateInstance(command);
                string message = "";
                // The Result is only printed here; Revit shows the message to the user when a
                // command returns Failed.
                Result result = external.Execute(new ExternalCommandData(new UIApplication(active)), ref message, new ElementSet());
                Console.WriteLine(command + ": " + result + (message == "" ? "" : " (" + message + ")"));
            }
            catch (Exception e)
            {
                Report(command + " failed", e);
            }
            ListModel(document);

            foreach (IExternalApplication external in started)
            {
                external.OnShutdown(application);
            }
            return 0;
        }

        /// <summary>
        /// As Revit does for a failing add-in: says what failed and goes on.
        /// </summary>
        private static void Report(string what, Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            Console.WriteLine("[Revit] " + what + ": " + e.GetType().Name + ": " + e.Message);
        }

        /// <summary>
        /// Kept apart from Main: the buttons hold WPF images, which Mono cannot load.
        /// </summary>
        private static void ShowRibbon(UIControlledApplication application, Dictionary<string, string> commands)
        {
            foreach (string tab in application.RibbonTabNames)
            {
                Console.WriteLine("Ribbon tab " + tab);
                foreach (RibbonPanel panel in application.GetRibbonPanels(tab))
                {
                    Console.WriteLine("  panel " + panel.Name);
                    foreach (PushButtonData button in panel.GetItems())
                    {
                        Console.WriteLine("    [" + button.Text.Replace("\n", "").Replace("  ", " ") + "] runs " + button.ClassName + ", icon " + button.LargeImage);
                        commands[button.ClassName] = button.AssemblyName;
                    }
                }
            }
        }

        private static void ListModel(Document document)
        {
            Console.WriteLine("The model holds:");
            foreach (IGrouping<string, Element> kind in new FilteredElementCollector(document).GroupBy(element => element.GetType().Name).OrderBy(kind => kind.Key))
            {
                foreach (Element element in kind)
                {
                    Console.WriteLine("  " + kind.Key + ": " + element.Name + Details(element));
                }
            }
            foreach (Category category in document.Settings.Categories.Where(category => category.SubCategories.Any()))
            {
                Console.WriteLine("  Subcategories of " + category.Name + ": " + string.Join(", ", category.SubCategories.Select(subcategory => subcategory.Name)));
            }
            Console.WriteLine("  Worksets: " + string.Join(", ", new FilteredWorksetCollector(document).Select(workset => workset.Name)));
        }

        private static string Details(Element element)
        {
            if (element.Location is LocationPoint location)
            {
                return " at " + location.Point + (location.Rotation == 0 ? "" : ", turned " + Math.Round(location.Rotation * 180 / Math.PI) + " degrees");
            }
            if (element is View view)
            {
                List<string> filters = view.GetFilters().Select(id => view.Document.GetElement(id).Name + (view.GetFilterVisibility(id) ? "" : " (hidden)")).ToList();
                List<string> hidden = new FilteredWorksetCollector(view.Document).Where(workset => view.GetWorksetVisibility(workset.Id) == WorksetVisibility.Hidden).Select(workset => workset.Name).ToList();
                return " (" + view.ViewType + ", " + view.DetailLevel + (view.IsTemplate ? ", template" : "") + ")"
                    + (filters.Count > 0 ? "; filters: " + string.Join(", ", filters) : "")
                    + (hidden.Count > 0 ? "; hidden worksets: " + string.Join(", ", hidden) : "");
            }
            return "";
        }
    }
}
