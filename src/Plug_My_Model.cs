using System;
using System.IO;
using System.Reflection;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace ALBETRA
{
    public class Plug_My_Model : IExternalApplication
    {

        public Result OnStartup(UIControlledApplication application)
        {

            // The assembly path is the base for finding icons two folders up.
            string dllPath = Assembly.GetExecutingAssembly().Location;
            string dllDirectory = Path.GetDirectoryName(dllPath); // Obtiene la ruta del directorio del ensamblado
            // Obtén el directorio padre del directorio dllDirectory
            DirectoryInfo parentDirectory = Directory.GetParent(dllDirectory);

            // Icons live in an icons folder two levels above the DLL's folder; if either parent is
            // missing the path becomes just the icons suffix and image loading fails.
            string iconsPath = Directory.GetParent(parentDirectory?.FullName)?.FullName + @"\icons\";


            // CreateRibbonTab throws if a tab with this name already exists, so this name must
            // stay unique across add-ins.
            string tabName = "PlugMyModel";

            // Crear un Tab en la cinta de opciones

            application.CreateRibbonTab(tabName);

            // Crear un Panel dentro del Tab en la cinta de opciones

            RibbonPanel modelingPanel = application.CreateRibbonPanel(tabName, "Modeling");


            // Crear un botón en el Panel

            modelingPanel.AddItem(new PushButtonData("ALBETRA_CeilingCenter", "Ceiling \n organizer", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_CeilingCenter).FullName)
            {
                // Agregar la imagen del icono al botón
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconsPath + "Albetra-Icon-CeilinOrganizer-32x32.png"))
            });

            // Each button binds to the command class by its full type name inside this same
            // assembly, so renaming a class breaks its button.
            modelingPanel.AddItem(new PushButtonData("ALBETRA_Offset_Item_toSurface", "Magnetized\n Surface", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_Offset_Item_toSurface).FullName)
            {
                // Agregar la imagen del icono al botón
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconsPath + "Albetra-Icon-MagnetizedSurface-32x32.png"))
            });

            // Panels appear left to right in the order they are created.
            RibbonPanel generalPanel = application.CreateRibbonPanel(tabName, "General");

            generalPanel.AddItem(new PushButtonData("ALBETRA_CopyFilter", "Copy Filter", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_CopyFilter).FullName)
            {
                // Agregar la imagen del icono al botón
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconsPath + "Albetra-Icon-CopyFilter-32x32.png"))
            });
            generalPanel.AddItem(new PushButtonData("ALBETRA_Create3DViewsForWorksets", "WorkSets Views", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_Create3DViewsForWorksets).FullName)
            {
                // Agregar la imagen del icono al botón
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconsPath + "Albetra-Icon-WorksetsViews-32x32.png"))
            });



            return Result.Succeeded;
        }


        /// <summary>
        /// Nothing to release on shutdown; the ribbon is rebuilt on every startup.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }


}
