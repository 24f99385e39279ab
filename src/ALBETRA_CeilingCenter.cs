/*
 * Moves the selected point-placed family instances in plan so each sits at the middle of a ceiling
 * module. The command first asks for a module size in millimetres through a modal dialog. It then
 * gathers ceilings from the host model and from loaded links, together with each link's transform.
 * For each selected element it finds the ceiling that a vertical probe line crosses nearest to the
 * element, and measures from that ceiling's upward-facing edges to get an X and a Y offset. Each
 * stage consumes the previous stage's dictionary, and only the last step changes the model, in one
 * transaction, when the dialog reports its button pressed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System.Windows.Media.Media3D;
using System.Windows.Controls;

namespace ALBETRA
{
    [Transaction(TransactionMode.Manual)]
    public class ALBETRA_CeilingCenter : IExternalCommand
    {
        /// <summary>
        /// Module size as read from the dialog, in millimetres; ceilingStepFt holds the same size
        /// in Revit's internal feet.
        /// </summary>
        private double ceilingStep { get; set; }
        private double ceilingStepFt { get; set; }
        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // get the DB document
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.DB.Document doc = uiDoc.Document;
            // get the ceiling height step
            ALBETRA_CeilingCenter_UserControl userControl = new ALBETRA_CeilingCenter_UserControl();
            ALBETRA_00_UniversalSimpleMainWindow mainWindow = new ALBETRA_00_UniversalSimpleMainWindow(userControl, 400, 260); // name of the UserControl window and width and height.
            // ShowDialog blocks until the dialog closes, so the step and the button flag read
            // below are final.
            mainWindow.ShowDialog();
            ceilingStep = userControl.ceilingStep;
            // There are 304.8 mm in a foot, so a 600 mm step becomes about 1.9685 ft.
            ceilingStepFt = ceilingStep / 304.8;

            // get the info:  list of ceilings (including the nested links) and ElementId and MiddlePoint of elements to move. 
            Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Transform> ceilingElementsTransform = FindCeilingElementsIncludingNested(doc);
            // An empty selection gives an empty dictionary, so every later stage works on nothing
            // and no element moves.
            Dictionary<Autodesk.Revit.DB.Element, XYZ> elementCenters = GetElementCenters(uiDoc);
            // "элемент": "ближайший потолок"
            Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> elementToCeilingMap = ElementCeilingPair(doc, elementCenters, ceilingElementsTransform);
            // check the distance to nearest ceiling: "элемент": [dx, dy]
            Dictionary<Autodesk.Revit.DB.Element, List<double>> distToCeiling = CalculateDistancesToCeiling(elementCenters, elementToCeilingMap, ceilingElementsTransform, ceilingStepFt);

            // move the elements
            if (userControl.userButtonPressed)
            {
                // The analysis above runs even when the button was not pressed; only this step is
                // skipped.
                MoveElements(doc, distToCeiling);
            }

            // Succeeded is returned on every path, including when nothing was moved.
            return Autodesk.Revit.UI.Result.Succeeded;
        }
        // FUNCTION to find ceiling elements (at links too)
        private Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Transform> FindCeilingElementsIncludingNested(Autodesk.Revit.DB.Document doc)
        {
            // Keys are ceilings. The value is the link's total transform, or null for ceilings of
            // the host document. Later methods branch on that null to decide whether the geometry
            // must first be moved into host coordinates.
            Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Transform> ceilingElementsTransform = new Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Transform>();

            // Добавление ceilings из текущего документа (не более)
            FilteredElementCollector ceilingCollector = new FilteredElementCollector(doc);
            ceilingCollector.OfClass(typeof(Ceiling));
            foreach (Element ceiling in ceilingCollector)
            {
                ceilingElementsTransform[ceiling] = null;  // null для дальнейшей обработки
            }

            // Добавление ceilings из всех связей
            ICollection<ElementId> linkInstances = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).ToElementIds();

            foreach (ElementId linkInstanceId in linkInstances)
            {
                if (linkInstanceId == null)
                {
                    continue;
                }

                RevitLinkInstance revitLinkInstance = doc.GetElement(linkInstanceId) as RevitLinkInstance;
                if (revitLinkInstance == null)
                {
                    continue;
                }

                Autodesk.Revit.DB.Document linkDoc = revitLinkInstance.GetLinkDocument();
                // The total transform maps link coordinates to host coordinates, so linked ceiling
                // solids can be compared with host element positions.
                Transform totalTransform = revitLinkInstance.GetTotalTransform();

                // GetLinkDocument gives null when the link's document is not loaded; such a link
                // contributes no ceilings.
                if (linkDoc == null)
                {
                    continue;
                }

                FilteredElementCollector linkCeilingCollector = new FilteredElementCollector(linkDoc);
                linkCeilingCollector.OfClass(typeof(Ceiling));
                // ИЗМЕНЕНИЕ ТРАНСФОРМАЦИИ ПОТОЛКА ЗАГРУЖЕННОЙ МОДЕЛИ
                foreach (Element element in linkCeilingCollector)
                {
                    // Every ceiling of one link instance shares that instance's transform.
                    ceilingElementsTransform[element] = totalTransform;
                }
            }
            return ceilingElementsTransform;
        }
        // FUNCTION to find element's center
        private Dictionary<Autodesk.Revit.DB.Element, XYZ> GetElementCenters(UIDocument uidoc)
        {
            Dictionary<Autodesk.Revit.DB.Element, XYZ> elementCenters = new Dictionary<Autodesk.Revit.DB.Element, XYZ>();
            // Only the current selection is processed; nothing is picked interactively.
            ICollection<ElementId> selectedIds = uidoc.Selection.GetElementIds();
            if (selectedIds.Count == 0)
            {
                ALBETRA_00_Small_Message_Window w = new ALBETRA_00_Small_Message_Window("Please, select objects to move");
                // Show is non-modal, so execution continues and the method returns an empty
                // dictionary.
                w.Show();
                w.Activate();
            }

            foreach (ElementId elementId in selectedIds)
            {
                Autodesk.Revit.DB.Element element = uidoc.Document.GetElement(elementId);

                // Elements without a point location, such as line-based ones, give null and are
                // left out, so they are never moved.
                XYZ center = GetElementCenter(element);
                if (center != null)
                {
                    elementCenters.Add(element, center);
                }
            }
            return elementCenters;
        }
        /// <summary>
        /// Returns the insertion point of point-placed elements and null for every other kind of
        /// location.
        /// </summary>
        private XYZ GetElementCenter(Autodesk.Revit.DB.Element element)
        {
            // Если элемент - семейство, получаем его размещение
            LocationPoint locationPoint = element.Location as LocationPoint;
            if (locationPoint != null)
            {
                return locationPoint.Point;
            }
            return null; 
        }
        // FUNCTION to find the nearest ceiling for each initial element
        private Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> ElementCeilingPair(
            Autodesk.Revit.DB.Document doc,
            Dictionary<Autodesk.Revit.DB.Element, XYZ> elementCenters,
            Dictionary<Autodesk.Revit.DB.Element, Transform> ceilingElementsTransform)
        {
            // The result maps each element to the ceiling whose crossing with a vertical probe
            // line lies nearest to it. Elements with no crossing are left out of the result and
            // listed in a message.
            Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> elementToCeilingMap = new Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element>();
            // Ids of probed elements whose line met no ceiling face, reported together after the
            // loop.
            List<ElementId> elementsNoCeiling = new List<ElementId>();
            foreach (var elementCenter in elementCenters)
            {
                Autodesk.Revit.DB.Element element = elementCenter.Key;
                XYZ point = elementCenter.Value;

                // Only family instances are probed; other elements with a point location get no
                // ceiling and are therefore never moved.
                if (element is FamilyInstance familyInstance)
                {
                    LocationPoint locationPoint = familyInstance.Location as LocationPoint;
                    if (locationPoint != null)
                    {

                        XYZ centerPoint = locationPoint.Point;
                        // The probe line runs from 5 ft below to 5 ft above the insertion point,
                        // so only ceilings within that vertical band can be found.
                        Line line = Line.CreateBound(new XYZ(centerPoint.X, centerPoint.Y, centerPoint.Z - 5),
                            new XYZ(centerPoint.X, centerPoint.Y, centerPoint.Z + 5));

                        Dictionary<XYZ, Autodesk.Revit.DB.Element> intersectionToElementMap = new Dictionary<XYZ, Autodesk.Revit.DB.Element>();
                        
                        foreach (var ceilingElement in ceilingElementsTransform)
                        {
                            Autodesk.Revit.DB.Element ceiling = ceilingElement.Key;
                            Transform transform = ceilingElement.Value;

                            List<XYZ> intersectionPoints = new List<XYZ>();
                            // Default Options return the ceiling's solids in its own document's
                            // coordinates, which is why linked ones are transformed below.
                            GeometryElement geomElement = ceiling.get_Geometry(new Options());
                            foreach (GeometryObject geomObject in geomElement)
                            {
                                Solid curSolid = geomObject as Solid;
                                if (curSolid != null)
                                {
                                    // AT THE ORIGINAL PROJECT
                                    if (transform == null)
                                    {
                                        // For host ceilings every non-vertical face of the solid
                                        // is tested, so both its bottom and its top face can add a
                                        // point.
                                        foreach (Face geomFace in curSolid.Faces)
                                        {
                                            // Vertical faces are skipped; only faces that a
                                            // vertical line can cross at a single point are
                                            // tested.
                                            if (!IsVerticalFace(geomFace))
                                            {
                                                IntersectionResultArray results;
                                                SetComparisonResult result = geomFace.Intersect(line, out results);

                                                if (result == SetComparisonResult.Overlap)
                                                {
                                                    foreach (IntersectionResult curIntersection in results)
                                                    {
                                                        intersectionPoints.Add(curIntersection.XYZPoint);
                                                        // Only the first intersection reported for a face is
                                                        // kept; break leaves the results loop.
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    // AT THE LINKED PROJECT WITH TRANSFORM
                                    else
                                    {
                                        // Linked solids are moved into host coordinates before
                                        // intersecting, because the probe line is built from host
                                        // coordinates.
                                        Solid transformedSolid = SolidUtils.CreateTransformed(curSolid, transform);
                                        foreach (Face geomFace in transformedSolid.Faces)
                                        {
                                            if (!IsVerticalFace(geomFace))
                                            {
                                                IntersectionResultArray results;
                                                SetComparisonResult result = geomFace.Intersect(line, out results);

                                                if (result == SetComparisonResult.Overlap)
                                                {
                                                    foreach (IntersectionResult curIntersection in results)
                                                    {
                                                        intersectionPoints.Add(curIntersection.XYZPoint);
                                                        break;
                                                    }
                                                }
                                            }
                                            // For linked ceilings the face loop stops at the first
                                            // face that yields a point.
                                            if (intersectionPoints.Count > 0)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    // Once a solid has produced points, the remaining geometry
                                    // objects of this ceiling are not examined.
                                    if (intersectionPoints.Count > 0)
                                    {
                                        break;
                                    }
                                }
                            }
                            foreach (var intersection in intersectionPoints)
                            {
                                // Each crossing point is tagged with its ceiling so the nearest
                                // point can be traced back to it; a ceiling with no crossing adds
                                // nothing.
                                intersectionToElementMap[intersection] = ceiling;
                            }
                        }

                        if (intersectionToElementMap.Count == 0)
                        {
                            elementsNoCeiling.Add(element.Id);
                        }
                        else
                        {
                            // Picks the crossing nearest the insertion point; because the
                            // comparison is <=, a tie goes to the later entry. Example: an element
                            // at Z 10 ft under a host ceiling with faces at 12 and 12.1 ft gives
                            // distances 2 and 2.1, so the point at 12 ft wins.
                            XYZ closestPoint = null;
                            foreach (var kvp in intersectionToElementMap)
                            {
                                XYZ intersectionPoint = kvp.Key;
                                if (closestPoint == null)
                                {
                                    closestPoint = intersectionPoint;
                                }
                                else if (point.DistanceTo(intersectionPoint) <= point.DistanceTo(closestPoint))
                                {
                                    closestPoint = intersectionPoint;
                                }
                            }
                            elementToCeilingMap[element] = intersectionToElementMap[closestPoint];
                        }
                    }
                }
            }
            if (elementsNoCeiling.Count > 0)
            {
                // The window is non-modal, so the method returns and processing continues with the
                // elements that did get a ceiling.
                ALBETRA_00_Small_Message_Window wnd = new ALBETRA_00_Small_Message_Window("Those elements don´t have any ceiling near (id):\n" + string.Join("\n", elementsNoCeiling));
                wnd.Show();
                wnd.Activate();
            }
            return elementToCeilingMap;
        }
        // FUNCTION to define the distance to Ceiling Step
        private Dictionary<Autodesk.Revit.DB.Element, List<double>> CalculateDistancesToCeiling(
            Dictionary<Autodesk.Revit.DB.Element, XYZ> elementCenters,
            Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> elementToCeilingMap,
            Dictionary<Autodesk.Revit.DB.Element, Transform> ceilingElementsTransform,
            double ceilingStepFt)
        {
            // The result maps each element to [dx, dy] in feet: the plan shift that puts it at the
            // middle of a ceiling module.
            Dictionary<Autodesk.Revit.DB.Element, List<double>> distances = new Dictionary<Autodesk.Revit.DB.Element, List<double>>();

            foreach (var kvp in elementToCeilingMap)
            {
                Autodesk.Revit.DB.Element el = kvp.Key;
                Autodesk.Revit.DB.Element ceiling = kvp.Value;
                // The ceiling is always a key here, because elementToCeilingMap takes its values
                // from this dictionary.
                Transform transform = ceilingElementsTransform[ceiling];

                GeometryElement geomElement = ceiling.get_Geometry(new Options());
                List<Line> topEdges = new List<Line>();
                foreach (GeometryObject geomObject in geomElement)
                {
                    Solid curSolid = geomObject as Solid;
                    if (curSolid != null)
                    {
                        if (transform == null)
                        {
                            foreach (Face geomFace in curSolid.Faces)
                            {
                                PlanarFace planarFace = geomFace as PlanarFace;
                                // Only planar faces pointing straight up are kept; their straight
                                // edges are the boundaries the offsets are measured from.
                                if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ))
                                {
                                    foreach (EdgeArray edgeArray in geomFace.EdgeLoops)
                                    {
                                        foreach (Edge edge in edgeArray)
                                        {
                                            // Edges whose curve is not a Line, such as arcs, are
                                            // ignored.
                                            Line line = edge.AsCurve() as Line;
                                            if (line != null)
                                            {
                                                topEdges.Add(line);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            Solid transformedSolid = SolidUtils.CreateTransformed(curSolid, transform);
                            foreach (Face geomFace in transformedSolid.Faces)
                            {
                                PlanarFace planarFace = geomFace as PlanarFace;
                                if (planarFace != null && planarFace.FaceNormal.IsAlmostEqualTo(XYZ.BasisZ))
                                {
                                    foreach (EdgeArray edgeArray in geomFace.EdgeLoops)
                                    {
                                        foreach (Edge edge in edgeArray)
                                        {
                                            Line line = edge.AsCurve() as Line;
                                            if (line != null)
                                            {
                                                topEdges.Add(line);
                                            }
                                        }
                                    }
                                }                                
                            }
                        }
                    }
                }
                // ПОИСК ПЕРЕСЕЧЕНИЙ
                // ЛЕВЕЛ ЧИСЛА КООРДИНАТЫ Z ВЕРШИН ГРАНИ
                List<double> allElevations = new List<double>();

                foreach (Line line in topEdges)
                {
                    // All edges of a horizontal face share one Z, so one end point gives the
                    // face's level; Distinct then leaves one entry per level.
                    double elevation = line.GetEndPoint(0).Z;
                    allElevations.Add(elevation);
                }
                List<double> finalElevations = allElevations.Distinct().ToList();

                // ХОРДЫ ИЗ ТОЧКИ ДЛЯ ПОИСКА ПЕРЕСЕЧЕНИЯ
                XYZ point = elementCenters[el];
                List<Line> raysX = new List<Line>();
                List<Line> raysY = new List<Line>();

                foreach (double elevation in finalElevations)
                {
                    // Rays are built at each top-face level, so they lie in the plane of the edges
                    // and can actually cross them.
                    XYZ rayStart = new XYZ(point.X, point.Y, elevation);
                    // Each ray reaches 200 ft in the negative X direction (and below, negative Y)
                    // from the element, so only edges on that side and within that range count.
                    XYZ rayEndX = new XYZ(point.X - 200, point.Y, elevation);
                    Line rayX = Line.CreateBound(rayStart, rayEndX);

                    XYZ rayEndY = new XYZ(point.X, point.Y - 200, elevation);
                    Line rayY = Line.CreateBound(rayStart, rayEndY);

                    raysX.Add(rayX);
                    raysY.Add(rayY);
                }
                // ИНИЦИАЛИЗАЦИЯ ИНДИКАТОРОВ ПЕРЕСЕЧЕНИЙ
                // Null until a ray meets an edge.
                XYZ crossingX = null;
                XYZ crossingY = null;

                // ПОИСК ПЕРЕСЕЧЕНИЙ - LINE X AND EDGES
                foreach (Line rayX in raysX)
                {
                    foreach (Line edge in topEdges)
                    {
                        SetComparisonResult result = rayX.Intersect(edge, out IntersectionResultArray crossings);
                        if (result == SetComparisonResult.Disjoint)
                            continue;
                        // Only the first reported intersection point of a non-disjoint result is
                        // used.
                        IntersectionResult crossing = crossings.Cast<IntersectionResult>().First();
                        // The nearest edge toward -X is the crossing with the largest X.
                        if (crossingX == null || crossing.XYZPoint.X > crossingX.X)
                        {
                            crossingX = crossing.XYZPoint;
                        }
                    }
                }
                // ПОИСК ПЕРЕСЕЧЕНИЙ - LINE Y AND EDGES
                foreach (Line rayY in raysY)
                {
                    foreach (Line edge in topEdges)
                    {
                        SetComparisonResult result = rayY.Intersect(edge, out IntersectionResultArray crossings);
                        if (result == SetComparisonResult.Disjoint)
                            continue;
                        IntersectionResult crossing = crossings.Cast<IntersectionResult>().First();
                        // The nearest edge toward -Y is the crossing with the largest Y.
                        if (crossingY == null || crossing.XYZPoint.Y > crossingY.Y)
                        {
                            crossingY = crossing.XYZPoint;
                        }
                    }
                }
                // An element whose rays meet no edge has no module reference and stays where it is.
                if (crossingX == null || crossingY == null)
                {
                    continue;
                }
                // РАСПРЕДЕЛЕНИЕ ЗНАЧЕНИЙ ПО МОДУЛЯМ
                List<double> translation = new List<double>();

                // a is the plan distance from the nearest edge on the -X side to the element; it
                // is normally zero or positive because the ray runs toward -X.
                double a = point.X - crossingX.X;
                if (a < 0)
                {
                    // In C#, % keeps the sign of its left operand; here -a is positive, giving |a|
                    // mod step minus half a step.
                    a = -a % ceilingStepFt - ceilingStepFt / 2;
                }
                else
                {
                    // For a >= 0 the shift is half a step minus (a mod step), which lands the
                    // element at the middle of its module. Example with a 600 mm step (1.9685 ft)
                    // and a = 5 ft: 5 % 1.9685 = 1.063, so a becomes -1.063 + 0.984 = -0.079 ft,
                    // leaving the element 4.921 ft, exactly 2.5 steps, from the edge.
                    a = -a % ceilingStepFt + ceilingStepFt / 2;
                }

                // Same calculation along Y, measured from the nearest edge on the -Y side.
                double b = point.Y - crossingY.Y;
                if (b < 0)
                {
                    b = -b % ceilingStepFt - ceilingStepFt / 2;
                }
                else
                {
                    b = -b % ceilingStepFt + ceilingStepFt / 2;
                }

                translation.Add(a);
                translation.Add(b);

                // Elements skipped above have no entry, so MoveElements leaves them untouched.
                distances[el] = translation;
            }
            return distances;
        }
        // FUNCTION to move elements 
        public void MoveElements(Autodesk.Revit.DB.Document doc, Dictionary<Autodesk.Revit.DB.Element, List<double>> distances)
        {
            // All moves share one transaction, so they are committed together and undone as one
            // step.
            using (Transaction t = new Transaction(doc, "Moving elements in the ceiling"))
            {
                t.Start();

                foreach (var kvp in distances)
                {
                    Autodesk.Revit.DB.Element element = kvp.Key;
                    List<double> translation = kvp.Value;

                    // Every key came through GetElementCenters, which kept only elements with a
                    // LocationPoint; the new point keeps the old Z, so only the plan position
                    // changes.
                    LocationPoint locationPoint = element.Location as LocationPoint;

                    // Получите текущую точку размещения
                    XYZ currentLocation = locationPoint.Point;

                    // Создайте новую точку размещения с заданными координатами смещения
                    XYZ newLocation = new XYZ(currentLocation.X + translation[0], currentLocation.Y + translation[1], currentLocation.Z);

                    // Установите новое размещение семейства
                    locationPoint.Point = newLocation;
                }

                t.Commit();
            }
        }

        /// <summary>
        /// Treats a face as vertical when the Z part of its normal at parameter (0,0) is below
        /// 1e-6. A planar face has the same normal everywhere; for a curved face only that one
        /// point is sampled.
        /// </summary>
        private bool IsVerticalFace(Face face)
        {
            XYZ normal = face.ComputeNormal(new UV(0, 0));

            // Вычислите величину Z-компоненты
            double zComponent = Math.Abs(normal.Z);

            // Проверьте, что Z-компонента близка к 0
            return zComponent < 0.000001;
        }
    }

}
