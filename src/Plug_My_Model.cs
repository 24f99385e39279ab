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
            string DLLDIR = Assembly.GetExecutingAssembly().Location;
            string TestDirectory = Path.GetDirectoryName(DLLDIR); // Obtiene la ruta del directorio del ensamblado
            // Obtén el directorio padre del directorio TestDirectory
            DirectoryInfo parentDirectory = Directory.GetParent(TestDirectory);

            // Icons live in an icons folder two levels above the DLL's folder; if either parent is
            // missing the path becomes just the icons suffix and image loading fails.
            string iconsPath = Directory.GetParent(parentDirectory?.FullName)?.FullName + @"\icons\";


            // CreateRibbonTab throws if a tab with this name already exists, so this name must
            // stay unique across add-ins.
            string tabName = "PlugMyModel";

            // 1. Crear un Tab en la cinta de opciones

            application.CreateRibbonTab(tabName);

            // 2. Crear un Panel dentro del Tab en la cinta de opciones

            RibbonPanel panel = application.CreateRibbonPanel(tabName, "Modeling");


            // 3. Crear un botón en el Panel

            panel.AddItem(new PushButtonData("ALBETRA_CeilingCenter", "Ceiling \n organizer", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_CeilingCenter).FullName)
            {
                // 3.1 Agregar la imagen del icono al botón
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconsPath + "Albetra-Icon-CeilinOrganizer-32x32.png"))
            });

            // Each button binds to the command class by its full type name inside this same
            // assembly, so renaming a class breaks its button.
            panel.AddItem(new PushButtonData("ALBETRA_Offset_Item_toSurface", "Magnetized\n Surface", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_Offset_Item_toSurface).FullName)
            {
                // 3.1 Agregar la imagen del icono al botón
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconsPath + "Albetra-Icon-MagnetizedSurface-32x32.png"))
            });

            // Panels appear left to right in the order they are created.
            RibbonPanel panel2 = application.CreateRibbonPanel(tabName, "General");

            panel2.AddItem(new PushButtonData("ALBETRA_CopyFilter", "Copy Filter", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_CopyFilter).FullName)
            {
                // 3.1 Agregar la imagen del icono al botón
                LargeImage = new System.Windows.Media.Imaging.BitmapImage(new Uri(iconsPath + "Albetra-Icon-CopyFilter-32x32.png"))
            });
            panel2.AddItem(new PushButtonData("ALBETRA_Create3DViewsForWorksets", "WorkSets Views", Assembly.GetExecutingAssembly().Location, typeof(ALBETRA_Create3DViewsForWorksets).FullName)
            {
                // 3.1 Agregar la imagen del icono al botón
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
