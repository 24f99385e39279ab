using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ALBETRA
{
    public partial class ALBETRA_CopyFilter_UserControl : UserControl
    {
        /// <summary>
        /// Set once in the constructor from the command's active document.
        /// </summary>
        public UIDocument uiDoc;
        public Document doc;
        public ALBETRA_CopyFilter_UserControl(UIDocument uiDoc)
        {
            InitializeComponent();
            this.uiDoc = uiDoc;
            this.doc = uiDoc.Document;
        }
    }
}
