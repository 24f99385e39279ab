/*
 * Creates one isometric 3D view per user workset, named prefix + workset name + suffix, in which
 * only that workset is visible. Execute shows the prefix/suffix control modally and calls
 * RunProgram only when the control's button was pressed. RunProgram first checks the non-template
 * views for a name clash and, if any target name is taken, lists the clashes and creates nothing;
 * otherwise Create3DViews makes all views in one transaction.
 */
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Controls;
using Document = Autodesk.Revit.DB.Document;
using System.Linq;

namespace ALBETRA
{
    [Transaction(TransactionMode.Manual)]
    public class ALBETRA_Create3DViewsForWorksets : IExternalCommand
    {
        public string preFix { get; set; }
        public string postFix { get; set; }
        public ALBETRA_00_UniversalSimpleMainWindow window { get; set; }
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            ALBETRA_Create3DViewsForWorksets_UserControl usercontrol = new ALBETRA_Create3DViewsForWorksets_UserControl();
            ALBETRA_00_UniversalSimpleMainWindow mainWindow = new ALBETRA_00_UniversalSimpleMainWindow(usercontrol, 400, 300);
            mainWindow.ShowDialog();
            preFix = usercontrol.preFix;
            postFix = usercontrol.postFix;
            // Closing the window with its own close button leaves userButtonPressed false, so no
            // views are made.
            if (usercontrol.userButtonPressed)
            {
                RunProgram(preFix, postFix, uiDoc);
            }
            return Result.Succeeded;
        }

        public List<Workset> CreateNewWorksetsList(Document doc)
        {
            // Only user worksets are collected, so other worksets get no view and their visibility
            // in the new views is left untouched.
            return new FilteredWorksetCollector(doc).OfKind(WorksetKind.UserWorkset).ToList();
        }

        public bool CheckNameCoincidence(Document doc, List<Workset> activeDocWorksets, string preFix, string postFix )
        {
            List<string> nonCreatedViews = new List<string>();

            FilteredElementCollector collector = new FilteredElementCollector(doc);
            collector.OfClass(typeof(View));
            List<View> viewCollector = collector.Cast<View>().ToList();
            // View templates are left out, so a template sharing a target name does not block
            // creation.
            viewCollector = viewCollector.Where(v => !v.IsTemplate).ToList();

            foreach (var worksetElement in activeDocWorksets)
            {
                foreach (var viewElement in viewCollector)
                {
                    // Example: prefix "3D_", workset "Walls", suffix "" gives "3D_Walls"; a match
                    // is recorded for each clashing workset-view pair.
                    if (viewElement.Name == (preFix + worksetElement.Name + postFix))
                    {
                        nonCreatedViews.Add(viewElement.Name);
                    }
                }
            }

            if (nonCreatedViews.Count > 0)
            {
                ALBETRA_00_Small_Message_Window smw = new ALBETRA_00_Small_Message_Window("Those views are already exist: \n" + string.Join("\n", nonCreatedViews));
                smw.Show();
                smw.Activate();
                // Returning true makes RunProgram skip creation entirely, so a single clash stops
                // all views.
                return true;
            }
            else return false;
        }

        public void Create3DViews(Document doc, List<Workset> activeDocWorksets, string preFix, string postFix)
        {
            List<string> createdViews = new List<string>();
            using (Transaction ts = new Transaction(doc, "Create 3D views for worksets"))
            {
                ts.Start();
                foreach (var worksetElement in activeDocWorksets)
                {
                    // The 3D view family type is looked up again for each workset, and the first
                    // one found is used.
                    View3D new3DView = View3D.CreateIsometric(doc, new FilteredElementCollector(doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>().FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional).Id);
                    new3DView.DetailLevel = ViewDetailLevel.Fine;
                    new3DView.Name = preFix + worksetElement.Name + postFix;
                    createdViews.Add(new3DView.Name);
                    // Every user workset is hidden first and the view's own workset made visible
                    // afterwards; reversing the order would hide it too.
                    foreach (var hiddenWorkset in activeDocWorksets)
                    {
                        new3DView.SetWorksetVisibility(hiddenWorkset.Id, WorksetVisibility.Hidden);
                    }
                    new3DView.SetWorksetVisibility(worksetElement.Id, WorksetVisibility.Visible);
                }
                ts.Commit();
            }
            ALBETRA_00_Small_Message_Window smw = new ALBETRA_00_Small_Message_Window("Created: \n" + string.Join("\n", createdViews));
            smw.Show();
            smw.Activate();
        }

        public void RunProgram(string preFix, string postFix, UIDocument uiDoc)
        {
            Document doc = uiDoc.Document;

            List<Workset> activeDocWorksets = CreateNewWorksetsList(doc);

            if(!CheckNameCoincidence(doc, activeDocWorksets, preFix, postFix))
            {
                Create3DViews(doc, activeDocWorksets, preFix, postFix);
            }
        }
    }
}
