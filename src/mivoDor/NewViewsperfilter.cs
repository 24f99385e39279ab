/*
 * Creates one isometric 3D view for each named parameter filter found in the active document. A
 * fixed list of names selects which ParameterFilterElements take part. Each matching filter gets a
 * view named after it. In that view all matching filters are applied and hidden except the view's
 * own, so the view hides the elements caught by the other filters. All views are created inside a
 * single transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
namespace mivoDor
{
    [Transaction(TransactionMode.Manual)]
    public class NewViewsperfilter : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message,
                                ElementSet elements)
        {
            // get the DB document
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;


            // Создаем список имен фильтров для искомых фильтров
            List<string> filterNames = new List<string>
            {
            "GEN-Fase-Cub-Fase_I_CubiertaPlana_EdificioPrincipalYTorreones",
            "GEN-Fase-Cub-Fase_II_CubiertaPlana_TorreonOeste",
            "GEN-Fase-Cub-Fase_III_CubiertaNaveLateral_OesteNorte",
            "GEN-Fase-Cub-Fase_IV_CubiertaNaveLateral_OesteSur",
            "GEN-Fase-Cub-Fase_V_CubiertaNaveLateral_EsteSur",
            "GEN-Fase-Cub-Fase_VI_CubiertaPlana_TorreonEste",
            "GEN-Fase-Cub-Fase_VII_CubiertaNaveLateral_EsteNorte",
            "GEN-Fase-Fac-Fase_I_FachadasInteriores_Norte",
            "GEN-Fase-Fac-Fase_I_NaveLateralOesteYTorreon",
            "GEN-Fase-Fac-Fase_II_FachadaEdificioPrincipal",
            "GEN-Fase-Fac-Fase_II_FachadasInteriores_Centro",
            "GEN-Fase-Fac-Fase_III_FachadaNaveLateral_OesteSur_IncluidoTestero",
            "GEN-Fase-Fac-Fase_III_FachadasInteriores_Sur",
            "GEN-Fase-Fac-Fase_IV_FachadaNaveLateral_EsteSur",
            "GEN-Fase-Fac-Fase_V_FachadaNaveLateral_EsteNorte_IncluidoTorreon",
            "GEN-Fase-Mar-ActuacionesFerroviarias_A",
            "GEN-Fase-Mar-ActuacionesFerroviarias_B",
            "GEN-Fase-Mar-Fase_I",
            "GEN-Fase-Mar-Fase_II",
            "GEN-Fase-Mar-Fase_III",
            "GEN-Fase-Mar-ReparacionesPuntuales"
            };

            // Находим все фильтры в проекте
            List<ParameterFilterElement> allFilters = new FilteredElementCollector(doc)
                .OfClass(typeof(ParameterFilterElement))
                .Cast<ParameterFilterElement>()
                .ToList();

            // Фильтруем фильтры по списку имен
            List<ParameterFilterElement> filtersToCreateViews = new List<ParameterFilterElement>();

            foreach (ParameterFilterElement filter in allFilters)
            {
                // Matching is exact and case-sensitive. Listed names with no filter in the
                // document are simply not used, and if none match, no view is created.
                if (filterNames.Contains(filter.Name))
                {
                    filtersToCreateViews.Add(filter);
                }
            }

            // create new views
            using (Transaction t = new Transaction(doc, "Применение фильтров"))
            {
                t.Start();

                foreach (ParameterFilterElement f in filtersToCreateViews)
                {
                    // новый вид
                    View3D isoView = View3D.CreateIsometric(doc, new FilteredElementCollector(doc)
                                                                            .OfClass(typeof(ViewFamilyType))
                                                                            .Cast<ViewFamilyType>()
                                                                            .FirstOrDefault(x => x.ViewFamily == ViewFamily.ThreeDimensional).Id);

                    // переименование
                    if (!(isoView is null))
                    {
                        // The view is named after the filter whose elements it is meant to show.
                        isoView.Name = f.Name;

                        // разделение контекста
                        foreach (ParameterFilterElement listedFilter in filtersToCreateViews)
                        {
                            // Every selected filter is added to every view and first switched to
                            // hidden.
                            isoView.AddFilter(listedFilter.Id);
                            isoView.SetFilterVisibility(listedFilter.Id, false);
                        }
                        // This runs after the loop, so it overrides the hidden setting for this
                        // view's own filter. Elements that match none of the filters stay visible.
                        isoView.SetFilterVisibility(f.Id, true);
                    }
                }

                t.Commit();
            }
            return Result.Succeeded;
        }
    }
}
