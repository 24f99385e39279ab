/*
 * Opens the filter-copy control, built from the active UIDocument, in an 800 by 760 modal host
 * window; all copying happens inside the control while the dialog is open.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ALBETRA
{
    [Transaction(TransactionMode.Manual)]
    public class ALBETRA_CopyFilter : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;

            ALBETRA_CopyFilter_UserControl usercontrol = new ALBETRA_CopyFilter_UserControl(uiDoc);
            ALBETRA_00_UniversalSimpleMainWindow mainWindow = new ALBETRA_00_UniversalSimpleMainWindow(usercontrol,800, 760);
            mainWindow.ShowDialog();
            mainWindow.Activate();
            // Reports success however the dialog was closed.
            return Result.Succeeded;
        }
    }
}
