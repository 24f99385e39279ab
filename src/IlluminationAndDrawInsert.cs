/*
 * Places one sign family instance for each cluster of fire-protection elements picked in a dialog.
 * The elements are first filtered by a chosen parameter value. They are then grouped by location,
 * and each group gets a count for each of the five element lists. Each group center is lifted to
 * the highest floor face found near it plus the sign height, then moved sideways onto the nearest
 * wall or column face within the grouping radius. Finally a rotated instance is created per group
 * in one transaction, with order parameters written per type. The stages pass dictionaries keyed
 * by XYZ from one to the next. The only link between them is position: index 0 to 4 of every count
 * list is the position of the source list in Execute, and the same index picks the order parameter
 * in PlaceFamilySymbols.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Transform = Autodesk.Revit.DB.Transform;

namespace ALBETRA
{
    /// <summary>
    /// Manual mode means Revit opens no transaction for the command; model changes happen only
    /// inside the transaction that PlaceFamilySymbols opens itself.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class IlluminationAndDrawInsert : IExternalCommand
    {
        /// <summary>
        /// Runs the whole pipeline in a fixed order, each stage taking the previous stage's
        /// dictionary. It returns Succeeded whenever no exception escapes, including when
        /// PlaceFamilySymbols returns early because no family was chosen.
        /// </summary>
        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            // The window is shown modally, so ShowDialog blocks until it closes and its public
            // fields are read only after that.
            IlluminationandDrawInsertMainWindow mainWindow = new IlluminationandDrawInsertMainWindow(uiDoc);
            mainWindow.ShowDialog();

            List<Element> listPCI_Elements_BIE = mainWindow.listPCI_Elements_BIE;
            List<Element> listPCI_Elements_Avisador = mainWindow.listPCI_Elements_Avisador;
            List<Element> listPCI_Elements_Pulsador = mainWindow.listPCI_Elements_Pulsador;
            List<Element> listPCI_Elements_ExtintorCO2 = mainWindow.listPCI_Elements_ExtintorCO2;
            List<Element> listPCI_Elements_ExtintorPolvo = mainWindow.listPCI_Elements_ExtintorPolvo;
            // The filter compares parameters by definition name, so the chosen Parameter only
            // supplies a name to match on every element.
            Autodesk.Revit.DB.Parameter filterparametrElementPCI = mainWindow.filterparametrElementPCI;
            string filterParametrElementPCIValue = mainWindow.filterParametrElementPCIValue;
            bool banderola = mainWindow.banderola;
            // The height, radius and floor height are treated as millimetres by the stages below,
            // which convert them to feet with 3.28084 / 1000.
            double alturaCartel = mainWindow.alturaCartel;
            double radioAgrupacion = mainWindow.radioAgrupacion;
            double alturaPiso = mainWindow.alturaPiso;
            FamilySymbol selectedCartelFamily = mainWindow.selectedCartelFamily;

            // The order of this list sets the type slot index: BIE is 0 and ExtintorPolvo is 4.
            // PlaceFamilySymbols maps slot i to parameterNames[i + 1], so this order and that name
            // list must stay aligned.
            List<List<Element>> allLists_ElementsPCI = new List<List<Element>>
            {
                listPCI_Elements_BIE,
                listPCI_Elements_Avisador,
                listPCI_Elements_Pulsador,
                listPCI_Elements_ExtintorCO2,
                listPCI_Elements_ExtintorPolvo
            };
            // This initial value is replaced through the out parameter of
            // CorrectHorizontalPosOfThePoint before it is read.
            Dictionary<XYZ, Line> newCenterAndLineVector = new Dictionary<XYZ, Line>();

            // An element that sits in two lists appears twice here. FindElementCenters keys by
            // element and keeps it once, and grouping counts it only under the first list that
            // contains it.
            List<Element> listPCI_Elements = allLists_ElementsPCI.SelectMany(list => list).ToList();
            listPCI_Elements = FilterPCIElementsByParameter(listPCI_Elements, filterparametrElementPCI, filterParametrElementPCIValue);

            // Throws, and so ends the command before any transaction starts, if any filtered
            // element has no point location.
            Dictionary<Element, XYZ> centersOfElements = FindElementCenters(doc, listPCI_Elements);
            Dictionary<XYZ, List<int>> GroupsCentersWithTypes = SearchGroupsOfElementsPCI(centersOfElements, allLists_ElementsPCI, alturaPiso, radioAgrupacion);

            // Floors from the host and from loaded links are gathered, each with the transform
            // that brings its geometry into host coordinates. The height probes are expressed in
            // host coordinates.
            Dictionary<Element, Transform> floorElements = FindFloorElementsIncludingNested(doc);
            Dictionary<XYZ, List<int>> GroupsCentersWithTypesHeightCorrect = CorrectHeightOfThePoint(floorElements, GroupsCentersWithTypes, alturaCartel);
            
            // Walls and columns are gathered the same way. Their faces are pre-extracted once here
            // so the per-group probing below does not rebuild geometry for every group.
            Dictionary<Element, Transform> allColumns = FindAllColumnIncludingNested(doc);
            Dictionary<Element, Transform> allWalls = FindAllWallsIncludingNested(doc);
            Dictionary<Face, XYZ> columnFacesWithCenters = GetColumnFacesWithCenters(allColumns);
            List<Face> allWallsFaces = GetAllWallfaces(allWalls);
            Dictionary<XYZ, List<int>> GroupsCentersWithTypesHeightCorrectandHorizontalPos = CorrectHorizontalPosOfThePoint(columnFacesWithCenters, allWallsFaces, GroupsCentersWithTypesHeightCorrect, radioAgrupacion, out newCenterAndLineVector);

            PlaceFamilySymbols(GroupsCentersWithTypesHeightCorrectandHorizontalPos, newCenterAndLineVector, selectedCartelFamily, doc, banderola);

            return Result.Succeeded;
        }
        /// <summary>
        /// Keeps, in input order, each element that has a parameter with the same definition name
        /// as the chosen one and whose text value or display value equals the filter text. An
        /// element without such a parameter is dropped. Each element is added at most once because
        /// the match breaks out of the parameter loop.
        /// </summary>
        private List<Element> FilterPCIElementsByParameter(List<Element> listPCI_Elements, Autodesk.Revit.DB.Parameter parameterPCIElement, string filterParametrElementPCIValue)
        {
            List<Element> filteredList = new List<Element>();

            foreach (Element element in listPCI_Elements)
            {
                ParameterSet parameters = element.Parameters;
                foreach (Autodesk.Revit.DB.Parameter parameter in parameters)
                {
                    // Matching is by name, so same-named parameters on different families or types
                    // all qualify.
                    if (parameter.Definition.Name == parameterPCIElement.Definition.Name)
                    {
                        // AsString returns null for non-text parameters, so for those the
                        // display-string test in the else branch is the one that can match, e.g. a
                        // number shown with its units.
                        if (parameter.AsString() == filterParametrElementPCIValue)
                        {
                            filteredList.Add(element);
                            break;
                        }
                        else if (parameter.AsValueString() == filterParametrElementPCIValue)
                        {
                            filteredList.Add(element);
                            break;
                        }
                    }
                }

            }
 

            return filteredList;
        }

        /// <summary>
        /// Greedy clustering. Each not-yet-grouped element in dictionary order becomes a seed and
        /// pulls in every ungrouped element inside a box around the seed's own point, not around
        /// the growing group's mean. Every element therefore ends up in exactly one group. Each
        /// group maps its center to a five-slot count list indexed like allLists_ElementsPCI.
        /// </summary>
        private Dictionary<XYZ, List<int>> SearchGroupsOfElementsPCI(Dictionary<Element, XYZ> centersOfElements, List<List<Element>> allLists_ElementsPCI, double alturaPiso, double radioAgrupacion)
        {
            // Converts millimetres to feet, Revit's internal length unit. For example, 1500 mm
            // gives 1500 × 3.28084 / 1000 = 4.92126 ft.
            double Grouping_Radius_feet = (radioAgrupacion * 3.28084) / 1000;
            double Floor_Height_feet = (alturaPiso * 3.28084) / 1000;
            Dictionary<XYZ, List<int>> GroupsCentersElementsTypes = new Dictionary<XYZ, List<int>>();
            // Shared across all seeds. It is what stops an element already absorbed by an earlier
            // group from seeding or joining another one.
            List<Element> listAddedElements = new List<Element>();

            foreach (KeyValuePair<Element, XYZ> seed in centersOfElements)
            {
                Element seedElement = seed.Key;
                XYZ seedCenter = seed.Value;
                if (listAddedElements.Contains(seedElement))
                {
                    continue;
                }
                listAddedElements.Add(seedElement);

                List<Element> groupElements = new List<Element> { seedElement };
                // Five slots are fixed here because Execute always passes exactly five lists.
                List<int> currentTypes = new List<int> { 0, 0, 0, 0, 0 };
                // The seed is counted once, under the first list that contains it.
                for (int type = 0; type < allLists_ElementsPCI.Count; type++)
                {                 
                    if (allLists_ElementsPCI[type].Contains(seedElement))
                    {
                        currentTypes[type]++;
                        break;
                    }                    
                }
                XYZ currentGroupCenter = new XYZ();
                foreach (KeyValuePair<Element, XYZ> candidate in centersOfElements)
                {
                    Element candidateElement = candidate.Key;
                    XYZ candidateCenter = candidate.Value;
                    if (listAddedElements.Contains(candidateElement))
                    {
                        continue;
                    }
                    // The test is a square in plan, ±R on X and on Y, plus a separate vertical
                    // window of ±floor height. With R = 4.92 ft, a candidate 4 ft away on both X
                    // and Y (about 5.66 ft diagonally) still joins the group.
                    if ((Math.Abs(candidateCenter.X - seedCenter.X) <= Grouping_Radius_feet) && (Math.Abs(candidateCenter.Y - seedCenter.Y) <= Grouping_Radius_feet) && (Math.Abs(candidateCenter.Z - seedCenter.Z) <= Floor_Height_feet))
                    {
                        listAddedElements.Add(candidateElement);
                        groupElements.Add(candidateElement);
                        for (int type = 0; type < allLists_ElementsPCI.Count; type++)
                        {
                            if (allLists_ElementsPCI[type].Contains(candidateElement))
                            {
                                currentTypes[type]++;
                                break;
                            }
                        }
                    }
                }
                // A lone element keeps its own location. Otherwise the group center is the mean of
                // all member points, so it can differ from the seed point.
                if (groupElements.Count == 1 )
                {
                    currentGroupCenter = seedCenter;
                }
                else
                {
                   currentGroupCenter = FindGroupCenter(groupElements, centersOfElements);
                }
                // Every group gets a freshly built XYZ key. The count list object is passed on
                // unchanged through the later stages.
                GroupsCentersElementsTypes[currentGroupCenter] = currentTypes;
            }          
            return GroupsCentersElementsTypes;
        }

        /// <summary>
        /// Maps each element to its LocationPoint. Any element with a curve or no location throws
        /// and ends the command. A null document yields an empty map, and then no groups and no
        /// signs.
        /// </summary>
        private Dictionary<Element, XYZ> FindElementCenters(Document doc, List<Element> listPCI_Elements)
        {
            Dictionary<Element, XYZ> centersOfElement = new Dictionary<Element, XYZ>();
            if (doc != null)
            {                
                foreach (Element element in listPCI_Elements )
                {
                    XYZ elementCenter = null;
                    LocationPoint locationPoint = element.Location as LocationPoint;
                    if (locationPoint != null)
                    {
                        elementCenter = locationPoint.Point;
                    }
                    else
                    {
                        throw new Exception("error_1, one of the selected elements doesn`t have a location");
                    }
                    centersOfElement[element] = elementCenter;
                }                
            }
            return centersOfElement;
        }
        /// <summary>
        /// Arithmetic mean of the member points. For example, (0,0,0) and (2,4,0) give (1,2,0). The
        /// divisor is the member count, and in the flow shown every member has an entry in the
        /// dictionary.
        /// </summary>
        private XYZ FindGroupCenter(List<Element> groupElements, Dictionary<Element, XYZ> centersOfElements)
        {                    
            double sumX = 0;
            double sumY = 0;
            double sumZ = 0;
            foreach (Element element in groupElements)
            {
                if (centersOfElements.TryGetValue(element, out XYZ center))
                {
                    sumX += center.X;
                    sumY += center.Y;
                    sumZ += center.Z;
                }
            }
            double avgX = sumX / groupElements.Count;
            double avgY = sumY / groupElements.Count;
            double avgZ = sumZ / groupElements.Count;
            XYZ groupCenter = new XYZ(avgX, avgY, avgZ);
            return groupCenter;
        }

        /// <summary>
        /// Collects Floor elements from the host document and from every loaded link instance. Host
        /// floors map to the identity transform and linked floors to their link's total transform,
        /// so later geometry can be moved into host coordinates.
        /// </summary>
        private Dictionary<Element, Transform> FindFloorElementsIncludingNested(Document doc)
        {
            Dictionary<Element, Transform> floorElementsTransform = new Dictionary<Element, Transform>();
            FilteredElementCollector projectCollector = new FilteredElementCollector(doc);
            FilteredElementCollector floorCollector = projectCollector.OfClass(typeof(Floor));
            ICollection<ElementId> linkedModelsIds;


            foreach (Element floorElement in floorCollector)
            {
                // Host floors are already in host coordinates, the probes' own, so they take the
                // identity transform.
                floorElementsTransform[floorElement] = Transform.Identity;
            }
            // Each link instance is handled separately. Two instances of the same link file add
            // the same floor elements, and the later instance's transform overwrites the earlier
            // one's in the dictionary.
            linkedModelsIds = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).ToElementIds();

            foreach (ElementId linkedModelId in linkedModelsIds)
            {
                if (linkedModelId == null) continue;

                RevitLinkInstance linkedModelInstance = doc.GetElement(linkedModelId) as RevitLinkInstance;
                if (linkedModelInstance == null) continue;

                Document linkedModelDoc = linkedModelInstance.GetLinkDocument();
                // GetTotalTransform maps the link document's coordinates into host coordinates,
                // including the instance's placement.
                Transform linkedModelTransform = linkedModelInstance.GetTotalTransform();

                // GetLinkDocument returns null for an unloaded link, which is then skipped.
                if (linkedModelDoc == null) continue;

                FilteredElementCollector linkCollector = new FilteredElementCollector(linkedModelDoc);
                FilteredElementCollector linkedModelFloorCollector = linkCollector.OfClass(typeof(Floor));
                foreach (Floor floor in linkedModelFloorCollector)
                {
                    floorElementsTransform[floor] = linkedModelTransform;
                }
            }

            return floorElementsTransform;
        }
        /// <summary>
        /// Moves each group center vertically to the highest floor face hit by a vertical probe
        /// around it, plus the sign height. X and Y are kept.
        /// </summary>
        private Dictionary<XYZ, List<int>> CorrectHeightOfThePoint(Dictionary<Element, Transform> floorElementsTransform, Dictionary<XYZ, List<int>> groupsCentersWithTypes, double alturaCartelmm)
        {
            Dictionary<XYZ, List<int>> correctedGroupsCenters = new Dictionary<XYZ, List<int>>();
            // Example: a sign height of 2100 mm becomes 2100 × 3.28084 / 1000 ≈ 6.89 ft above the
            // chosen floor face.
            double alturaCartelinFeet= (alturaCartelmm*3.28084) / 1000 ;

            foreach (KeyValuePair<XYZ, List<int>> kvp in groupsCentersWithTypes)
            {
                XYZ currentKeyXYZ = kvp.Key;
                // A vertical probe from 12 ft below to 6 ft above the group center, in feet. Only
                // floor faces whose hits fall inside that span are counted.
                Line testUpLine = Line.CreateBound(new XYZ(currentKeyXYZ.X, currentKeyXYZ.Y, currentKeyXYZ.Z - 12), new XYZ(currentKeyXYZ.X, currentKeyXYZ.Y, currentKeyXYZ.Z + 6));
                List<XYZ> listOfIntersections = new List<XYZ>();
                XYZ higherIntersection = null;
                foreach (KeyValuePair<Element, Transform> floor in floorElementsTransform)
                {
                    Element currentFloorElement = floor.Key;
                    Transform currentFloorTransform = floor.Value;
                    // Only top-level Solid objects of the floor geometry are tested here.
                    GeometryElement geomElement = currentFloorElement.get_Geometry(new Options());

                    foreach (GeometryObject geomObj in geomElement)
                    {
                        Solid solid = geomObj as Solid;

                        if (solid != null)
                        {
                            // The solid is moved into host coordinates so that intersection with
                            // the host-space probe is meaningful.
                            Solid transformedSolid = SolidUtils.CreateTransformed(solid, currentFloorTransform);

                            foreach (Face face in transformedSolid.Faces)
                            {
                                // Only near-horizontal planar faces, such as slab tops and
                                // bottoms, are tested. Side faces of the slab are ignored.
                                if (IsHorizontalFace(face))
                                {
                                    IntersectionResultArray intersections;
                                    SetComparisonResult result = face.Intersect(testUpLine, out intersections);

                                    if (result == SetComparisonResult.Overlap)
                                    {
                                        // Takes only the first intersection reported for each
                                        // face.
                                        foreach (IntersectionResult intersection in intersections)
                                        {
                                            listOfIntersections.Add(intersection.XYZPoint);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The highest hit wins, so a slab face up to 6 ft above the center beats the floor
                // below it.
                if (listOfIntersections.Count > 0)
                {
                    higherIntersection = listOfIntersections[0];
                    foreach (XYZ point in listOfIntersections)
                    {
                        if (point.Z > higherIntersection.Z)
                        {
                            higherIntersection = point;
                        }
                    }
                }
                // With no hit the sign height is added to the point's own height.
                if (listOfIntersections.Count == 0)
                {
                    higherIntersection = currentKeyXYZ;
                }

                // Example: a hit at Z = 10 ft with a 6.89 ft sign height gives Z = 16.89 ft, while
                // X and Y stay those of the group center.
                XYZ correctedGroupCenter = new XYZ(currentKeyXYZ.X, currentKeyXYZ.Y, higherIntersection.Z + alturaCartelinFeet);
                correctedGroupsCenters[correctedGroupCenter] = kvp.Value;
            }

            return correctedGroupsCenters;
        }

        /// <summary>
        /// Gathers family instances of the structural column and generic model categories, from the
        /// host and from every loaded link. Host elements map to the identity transform and linked
        /// elements to their link's total transform.
        /// </summary>
        private Dictionary<Element, Transform> FindAllColumnIncludingNested(Document doc)
        {
            List<Element> columnElements =new List<Element>();
            Dictionary<Element, Transform> allColumns = new Dictionary<Element, Transform>();

            FilteredElementCollector projectColumnCollector = new FilteredElementCollector(doc);
            // The filter calls narrow this same collector in place, and the ToElements result is
            // not used. The AddRange below then enumerates the filtered collector itself.
            projectColumnCollector.OfClass(typeof(FamilyInstance))
                 .OfCategory(BuiltInCategory.OST_StructuralColumns)
                 .WhereElementIsNotElementType()
                 .ToElements();
            columnElements.AddRange(projectColumnCollector);

            FilteredElementCollector projectGenericCollector = new FilteredElementCollector(doc);
            projectGenericCollector.OfClass(typeof(FamilyInstance))
                 .OfCategory(BuiltInCategory.OST_GenericModel)
                 .WhereElementIsNotElementType()
                 .ToElements();
            columnElements.AddRange(projectGenericCollector);             
            
            foreach (Element column in columnElements)
            {
                // Host elements are already in host coordinates and take the identity transform.
                // Linked ones take the link instance transform below.
                allColumns[column] = Transform.Identity;
            }
            ICollection<ElementId> linkedModelsIds;
            linkedModelsIds = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).ToElementIds();

            foreach (ElementId linkedModelId in linkedModelsIds)
            {
                if (linkedModelId == null) continue;

                RevitLinkInstance linkedModelInstance = doc.GetElement(linkedModelId) as RevitLinkInstance;
                if (linkedModelInstance == null) continue;

                Document linkedModelDoc = linkedModelInstance.GetLinkDocument();
                // Every linked column shares its instance's transform. A later instance of the
                // same link overwrites the entry for shared elements.
                Transform linkedModelTransform = linkedModelInstance.GetTotalTransform();
                List<Element> linkedElements = new List<Element>();

                if (linkedModelDoc == null) continue;

                FilteredElementCollector linkCollector = new FilteredElementCollector(linkedModelDoc);
                linkCollector.OfClass(typeof(FamilyInstance))
                  .OfCategory(BuiltInCategory.OST_StructuralColumns)
                  .WhereElementIsNotElementType()
                  .ToElements();
                linkedElements.AddRange(linkCollector);

                FilteredElementCollector linkGenericCollector = new FilteredElementCollector(linkedModelDoc);
                linkGenericCollector.OfClass(typeof(FamilyInstance))
                     .OfCategory(BuiltInCategory.OST_GenericModel)
                     .WhereElementIsNotElementType()
                     .ToElements();
                linkedElements.AddRange(linkGenericCollector);

                foreach (Element column in linkedElements)
                {
                    allColumns[column] = linkedModelTransform;
                }
            }
            return allColumns;
        }
        /// <summary>
        /// True when the face normal's Z component is within 0.001 of 1 or -1. Non-planar faces always return false.
        /// </summary>
        private bool IsHorizontalFace(Face face)
        {
            PlanarFace planarFace = face as PlanarFace;
            if (planarFace != null)
            {
                XYZ normal = planarFace.FaceNormal;
                // Example: a normal of (0,0,-1) gives 0 and counts as horizontal. A face tilted by
                // about 2.6° has |Z| ≈ 0.999 and fails.
                return 1 - Math.Abs(normal.Z) < 0.001; // Adjust tolerance as needed
            }
            return false;
        }
        /// <summary>
        /// Collects wall elements, not wall types, from the host and from loaded links. It uses the
        /// same transform rule as floors and columns: identity for host walls, the link's total
        /// transform for linked ones.
        /// </summary>
        private Dictionary<Element, Transform> FindAllWallsIncludingNested(Document doc)
        {
            List<Element> wallElements = new List<Element>();
            Dictionary<Element, Transform> allWalls = new Dictionary<Element, Transform>();

            FilteredElementCollector projectWallCollector = new FilteredElementCollector(doc);
            // As with columns, the filters narrow the collector in place before it is enumerated.
            projectWallCollector.OfCategory(BuiltInCategory.OST_Walls)
                .WhereElementIsNotElementType()
                .ToElements();
            wallElements.AddRange(projectWallCollector);

            foreach (Element wall in wallElements)
            {
                allWalls[wall] = Transform.Identity;
            }
            ICollection<ElementId> linkedModelsIds;
            linkedModelsIds = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).ToElementIds();

            foreach (ElementId linkedModelId in linkedModelsIds)
            {
                if (linkedModelId == null) continue;

                RevitLinkInstance linkedModelInstance = doc.GetElement(linkedModelId) as RevitLinkInstance;
                if (linkedModelInstance == null) continue;

                Document linkedModelDoc = linkedModelInstance.GetLinkDocument();
                Transform linkedModelTransform = linkedModelInstance.GetTotalTransform();
                List<Element> linkedElements = new List<Element>();

                if (linkedModelDoc == null) continue;

                FilteredElementCollector linkWallCollector = new FilteredElementCollector(linkedModelDoc);
                linkWallCollector.OfCategory(BuiltInCategory.OST_Walls)
                .WhereElementIsNotElementType()
                .ToElements();
                linkedElements.AddRange(linkWallCollector);

                foreach (Element wall in linkedElements)
                {
                    allWalls[wall] = linkedModelTransform;
                }
            }
            return allWalls;
        }
        /// <summary>
        /// Creates and configures one sign instance per group inside a single transaction. If any
        /// step throws, disposing the uncommitted transaction rolls back every instance created so
        /// far. A null family shows a dialog and changes nothing.
        /// </summary>
        private void PlaceFamilySymbols(Dictionary<XYZ, List<int>> GroupsCentersWithTypesHeightCorrect, Dictionary<XYZ, Line> newCenterAndLineVector, FamilySymbol familySymbol, Document doc, bool banderola)
        {
        
            if (familySymbol == null)
            {
                TaskDialog.Show("Error", "FamilySymbol is null.");
                return;
            }

            using (Transaction trans = new Transaction(doc, "Place Family Symbols"))
            {
                trans.Start();

                foreach (KeyValuePair<XYZ, List<int>> kvp in GroupsCentersWithTypesHeightCorrect)
                {
                    XYZ currentGroupCenter = kvp.Key;
                    List<int> currentGroupTypes = kvp.Value;
                        // CorrectHorizontalPosOfThePoint stores the same XYZ object as the key in
                        // both dictionaries, so this lookup finds the probe line chosen for this
                        // group.
                        Line currentLine = newCenterAndLineVector[currentGroupCenter];

                    // The rotation is the probe direction's plan angle minus 90°. Probes along +X,
                    // +Y, -X and -Y give -90°, 0°, 90° and -180° respectively.
                    double angleRadians = Math.Atan2(currentLine.Direction.Y, currentLine.Direction.X)-(Math.PI/2);
                    // The axis is vertical through the insertion point, so the rotation happens in
                    // plan. The 10 ft length only has to be non-zero.
                    XYZ newPoint = new XYZ(currentGroupCenter.X, currentGroupCenter.Y, currentGroupCenter.Z + 10);
                    Line familyAxislineToRotate = Line.CreateBound(currentGroupCenter, newPoint);
                    // Places a non-hosted instance of the selected type directly at the corrected
                    // group center.
                    FamilyInstance newFamilyInstance = doc.Create.NewFamilyInstance(currentGroupCenter, familySymbol, StructuralType.NonStructural);
                    ElementTransformUtils.RotateElement(doc, newFamilyInstance.Id, familyAxislineToRotate, angleRadians);


                    List<string> parameterNames = new List<string>
                    {
                        "Banderola", //0
                        "Cartel_BocaIncendioEquipada_Orden",//1
                        "Cartel_AvisadorSonoro_Orden",//2
                        "Cartel_PulsadorAlarma_Orden",//3
                        "Cartel_ExtintorCo2_Orden",//4
                        "Cartel_ExtintorPolvo_Orden",//5
                        "Cartel_NoUsarCasoIncendio_Orden",//6
                        "Cartel_NoUtilizarCasoEmergencia_Orden"//7
                    };

                    ParameterSet parameters = newFamilyInstance.Parameters;
                    // Slots with a count of exactly 1 get a running order number, zero slots stay
                    // 0, and larger counts are kept as they are. For example, [1,0,3,1,0] becomes
                    // [1,0,3,2,0].
                    List<int> renumberedTypes = new List<int>();
                    int order = 1;
                    foreach (int type in currentGroupTypes)
                    {
                        if(type==1)
                        { renumberedTypes.Add(order); order++; }
                        else  renumberedTypes.Add(type);
                    }
                    currentGroupTypes = renumberedTypes;

                    List<Autodesk.Revit.DB.Parameter> filteredParameterList = new List<Autodesk.Revit.DB.Parameter>();

                    foreach (Autodesk.Revit.DB.Parameter parameter in parameters)
                    {
                        // Banderola is written as an integer, 1 when the dialog's banderola flag
                        // is set and 0 otherwise.
                        if (parameter.Definition.Name == parameterNames[0])
                        {
                            if (banderola)
                            {
                                parameter.Set(1);
                            }
                            else { parameter.Set(0); }
                           
                        }

                    }
                    // The list is filled in the order of parameterNames 1 to 7. Positions 0 to 4
                    // then line up with the five type slots and 5 to 6 with the two extra signs,
                    // as long as the family has no name twice. A name the family lacks keeps its
                    // position with null, and nothing is written there.
                    for (int i = 1; i <= 7; i++)
                    {
                        foreach (Autodesk.Revit.DB.Parameter parameter in parameters)
                        {
                            if (parameter.Definition.Name == parameterNames[i])
                            {
                                filteredParameterList.Add(parameter);
                            }
                            else
                            {
                                continue;
                            }
                        }
                        // Pads with null when the family has no parameter with this name.
                        if (filteredParameterList.Count < i)
                        {
                            filteredParameterList.Add(null);
                        }
                    }


                    // Position i of the padded list holds parameterNames[i + 1], so slot i of the
                    // renumbered counts goes to the matching type's order parameter. The ?. skips
                    // names the family lacks.
                    for (int i = 0; i < 5; i++)
                    {
                        filteredParameterList[i]?.Set(currentGroupTypes[i]) ;
                    }
                    // The two extra signs, positions 5 and 6, are always written as 0.
                    for (int i = 5; i < 7; i++)
                    {
                        filteredParameterList[i]?.Set(0);
                    }
                }


                // Commits all instances and parameter values of this run at once.
                trans.Commit();
            }
        }
        /// <summary>
        /// Approximates a face's center as the midpoint of the UV bounding box of its edge start
        /// points, then maps that UV back onto the surface. For example, U from 0 to 2 and V from 0
        /// to 4 give UV (1,2). For an L-shaped face the result can lie outside the face.
        /// </summary>
        private XYZ GetFaceCenter(Face oneFace)
        {
            List<double> allU = new List<double>();
            List<double> allV = new List<double>();
            EdgeArrayArray edges = oneFace.EdgeLoops;

            foreach (EdgeArray edgeArray in edges)
            {
                foreach (Edge edge in edgeArray)
                {
                    // Evaluate(0) gives the start point of each edge. Projecting it onto the face
                    // yields its UV coordinates.
                    XYZ point = edge.Evaluate(0);
                    IntersectionResult projectionResult = oneFace.Project(point);
                    UV uvPoint = projectionResult.UVPoint;
                    allU.Add(uvPoint.U);
                    allV.Add(uvPoint.V);
                }
            }

            double maxU = allU.Max();
            double minU = allU.Min();
            double minV = allV.Min();
            double maxV = allV.Max();
            double centerU = (minU + maxU) / 2;
            double centerV = (maxV + minV) / 2;
            UV centerUV = new UV(centerU, centerV);
            XYZ faceCenter = oneFace.Evaluate(centerUV);

            return faceCenter;
        }
        /// <summary>
        /// Maps every face of each column or generic model solid to its approximate center, using
        /// GetFaceCenter. Both top-level solids and solids inside GeometryInstances are read, and
        /// each is moved into host coordinates first. Zero-volume solids are skipped because they
        /// carry no usable faces.
        /// </summary>
        private Dictionary<Face, XYZ> GetColumnFacesWithCenters(Dictionary<Element, Transform> allColumns)
        {
            Dictionary<Face, XYZ> columnFacesWithCenters = new Dictionary<Face, XYZ>();

            foreach (KeyValuePair<Element, Transform> columns in allColumns)
            {
                Element currentColumn = columns.Key;
                Transform currentTransform = columns.Value;
                GeometryElement geomElement = currentColumn.get_Geometry(new Options());

                foreach (GeometryObject geomObj in geomElement)
                {
                    Solid solid = geomObj as Solid;
                    if (solid != null && solid.Volume > 0)
                    {
                        Solid transformedSolid = SolidUtils.CreateTransformed(solid, currentTransform);
                        foreach (Face face in transformedSolid.Faces)
                        {
                            XYZ centerFace = GetFaceCenter(face);
                            columnFacesWithCenters[face] = centerFace;
                        }
                    }

                    GeometryInstance geomInst = geomObj as GeometryInstance;
                    if (geomInst != null)
                    {
                        // If the geometry object is a GeometryInstance, get the instance geometry
                        GeometryElement instanceGeom = geomInst.GetInstanceGeometry();
                        foreach (GeometryObject instanceGeomObj in instanceGeom)
                        {
                            // Curves and points of the family's geometry carry no faces.
                            Solid instanceSolid = instanceGeomObj as Solid;
                            if (instanceSolid != null && instanceSolid.Volume > 0)
                            {
                                // GetInstanceGeometry already places family geometry in the
                                // element's document coordinates, so only the link transform is
                                // still applied.
                                Solid transformedSolid = SolidUtils.CreateTransformed(instanceSolid, currentTransform);
                                foreach (Face face in transformedSolid.Faces)
                                {
                                    XYZ centerFace = GetFaceCenter(face);
                                    columnFacesWithCenters[face] = centerFace;
                                }
                            }
                        }
                    }
                }
            }
            return columnFacesWithCenters;
        }
        /// <summary>
        /// Returns the faces of every wall solid, moved into host coordinates. Faces of all
        /// orientations end up in the list, so wall ends and tops are probed too.
        /// </summary>
        private List<Face> GetAllWallfaces(Dictionary<Element, Transform> allWalls)
        {
            List<Face> allWallFace = new List<Face>();
            foreach (KeyValuePair<Element, Transform> wall in allWalls)
            {
                Element currentWall = wall.Key;
                Transform currentTransform = wall.Value;
                GeometryElement geomElement = currentWall.get_Geometry(new Options());

                if (geomElement != null)
                {
                    foreach (GeometryObject geomObj in geomElement)
                    {
                        if (geomObj != null)
                        {
                            Solid solid = geomObj as Solid;
                            if (solid != null)
                            {
                                Solid transformedSolid = SolidUtils.CreateTransformed(solid, currentTransform);
                                foreach (Face face in transformedSolid.Faces)
                                {
                                    XYZ faceNormal = GetFaceNormal(face);
                                    double wallVerticalityAngle=85;

                                    if (Math.Abs(faceNormal.Z) >= Math.Cos(wallVerticalityAngle * Math.PI / 180))
                                    {
                                        // Aceptar esta cara como una cara de pared
                                        allWallFace.Add(face);
                                    }
                                    allWallFace.Add(face);
                                }
                            }
                        }
                    }
                }
            }
            return allWallFace;
        }
        /// <summary>
        /// Each term is an edge vector crossed with the Z axis: (dx, dy, dz) becomes (dy, -dx, 0).
        /// For example, an edge along +X adds (0,-1,0). The Z component of the result is therefore
        /// always 0.
        /// </summary>
        private XYZ GetFaceNormal(Face face)
        {
            XYZ normal = XYZ.Zero;
            EdgeArrayArray edges = face.EdgeLoops;
            foreach (EdgeArray edgeArray in edges)
            {
                foreach (Edge edge in edgeArray)
                {
                    XYZ start = edge.AsCurve().GetEndPoint(0);
                    XYZ end = edge.AsCurve().GetEndPoint(1);
                    normal += (end - start).CrossProduct(XYZ.BasisZ);
                }
            }
            normal = normal.Normalize();
            return normal;
        }
        /// <summary>
        /// Snaps each height-corrected center sideways onto the nearest wall or column face. It
        /// probes four horizontal lines of the grouping radius along +X, -X, +Y and -Y at the
        /// center's height. The probe line holding the chosen point is returned through
        /// newCenterAndLineVector, keyed by the same new point object.
        /// </summary>
        private Dictionary<XYZ, List<int>> CorrectHorizontalPosOfThePoint(Dictionary<Face, XYZ> columnFacesWithCenters, List<Face> allWallsFaces, Dictionary<XYZ, List<int>> groupsCentersWithTypesHeightCorrect, double radioAgrupacion, out Dictionary<XYZ, Line> newCenterAndLineVector)
        {
            // Converts the radius to feet. For example, 1500 mm gives 4.92 ft, the length of each
            // probe.
            radioAgrupacion = (radioAgrupacion * 3.28084) / 1000;
            Dictionary<XYZ, List<int>> newGroupsCentersWithTypesHeightCorrect = new Dictionary<XYZ, List<int>>();
            newCenterAndLineVector = new Dictionary<XYZ, Line>();

            foreach (KeyValuePair<XYZ, List<int>> groupCenters in groupsCentersWithTypesHeightCorrect)
            {
                XYZ currentGroupCenter = groupCenters.Key;
                // All four probes start at the center. Line.CreateBound rejects points closer than
                // Revit's short-curve tolerance, so a zero radius fails here.
                Line testLineRight =Line.CreateBound(new XYZ(currentGroupCenter.X, currentGroupCenter.Y, currentGroupCenter.Z), new XYZ(currentGroupCenter.X + radioAgrupacion, currentGroupCenter.Y, currentGroupCenter.Z));
                Line testLineLeft = Line.CreateBound(new XYZ(currentGroupCenter.X, currentGroupCenter.Y, currentGroupCenter.Z), new XYZ(currentGroupCenter.X - radioAgrupacion, currentGroupCenter.Y, currentGroupCenter.Z));
                Line testLineFront = Line.CreateBound(new XYZ(currentGroupCenter.X, currentGroupCenter.Y, currentGroupCenter.Z), new XYZ(currentGroupCenter.X, currentGroupCenter.Y + radioAgrupacion, currentGroupCenter.Z));
                Line testLineBack = Line.CreateBound(new XYZ(currentGroupCenter.X, currentGroupCenter.Y, currentGroupCenter.Z), new XYZ(currentGroupCenter.X, currentGroupCenter.Y - radioAgrupacion, currentGroupCenter.Z));

                List<XYZ> listOfintersectionsLeft = new List<XYZ>();
                List<XYZ> listOfintersectionsRight = new List<XYZ>();
                List<XYZ> listOfintersectionsUp = new List<XYZ>();
                List<XYZ> listOfintersectionsDown = new List<XYZ>();


                XYZ wallClosestPointLeft = null;
                XYZ wallClosestPointRight = null;
                XYZ wallClosestPointUp = null;
                XYZ wallClosestPointDown = null;

                // Every wall face is tested against all four probes, and all reported hit points
                // are kept per direction.
                foreach (Face wallFaces in allWallsFaces)
                {
                    SetComparisonResult resultLeft = wallFaces.Intersect(testLineLeft, out IntersectionResultArray intersectionsLeft);
                    SetComparisonResult resultRight = wallFaces.Intersect(testLineRight, out IntersectionResultArray intersectionsRight);
                    SetComparisonResult resultUp = wallFaces.Intersect(testLineFront, out IntersectionResultArray intersectionsFront);
                    SetComparisonResult resultDown = wallFaces.Intersect(testLineBack, out IntersectionResultArray intersectionsBack);

                    if (resultLeft == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsLeft)
                        {
                            listOfintersectionsLeft.Add(intersection.XYZPoint);
                        }
                    }
                    if (resultRight == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsRight)
                        {
                            listOfintersectionsRight.Add(intersection.XYZPoint);
                        }
                    }
                    if (resultUp == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsFront)
                        {
                            listOfintersectionsUp.Add(intersection.XYZPoint);
                        }
                    }
                    if (resultDown == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsBack)
                        {
                            listOfintersectionsDown.Add(intersection.XYZPoint);
                        }
                    }
                }
                // FindClosestPoint returns the center itself when a direction has no hits. Those
                // placeholders are removed below.
                wallClosestPointLeft = FindClosestPoint(currentGroupCenter, listOfintersectionsLeft);
                wallClosestPointRight = FindClosestPoint(currentGroupCenter, listOfintersectionsRight);
                wallClosestPointUp = FindClosestPoint(currentGroupCenter, listOfintersectionsUp);
                wallClosestPointDown = FindClosestPoint(currentGroupCenter, listOfintersectionsDown);


                List<XYZ> listOfColumnIntersectionsLeft = new List<XYZ>();
                List<XYZ> listOfColumnIntersectionsRight = new List<XYZ>();
                List<XYZ> listOfColumnIntersectionsUp = new List<XYZ>();
                List<XYZ> listOfColumnIntersectionsDown = new List<XYZ>();

                XYZ columnClosestPointLeft = null;
                XYZ columnClosestPointRight = null;
                XYZ columnClosestPointUp = null;
                XYZ columnClosestPointDown = null;
                foreach (KeyValuePair<Face, XYZ> columnFace in columnFacesWithCenters)
                {
                    Face faceFromAllColumns = columnFace.Key;
                    SetComparisonResult resultCL = faceFromAllColumns.Intersect(testLineLeft, out IntersectionResultArray intersectionsColumnLeft);
                    SetComparisonResult resultCR = faceFromAllColumns.Intersect(testLineRight, out IntersectionResultArray intersectionsColumnRight);
                    SetComparisonResult resultCU = faceFromAllColumns.Intersect(testLineFront, out IntersectionResultArray intersectionsColumnUp);
                    SetComparisonResult resultCD = faceFromAllColumns.Intersect(testLineBack, out IntersectionResultArray intersectionsColumnDown);

                    if (resultCL == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsColumnLeft)
                        {
                            listOfColumnIntersectionsLeft.Add(intersection.XYZPoint);
                        }
                    }
                    if (resultCR == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsColumnRight)
                        {
                            listOfColumnIntersectionsRight.Add(intersection.XYZPoint);
                        }
                    }
                    if (resultCU == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsColumnUp)
                        {
                            listOfColumnIntersectionsUp.Add(intersection.XYZPoint);
                        }
                    }
                    if (resultCD == SetComparisonResult.Overlap)
                    {
                        foreach (IntersectionResult intersection in intersectionsColumnDown)
                        {
                            listOfColumnIntersectionsDown.Add(intersection.XYZPoint);
                        }
                    }
                }
                columnClosestPointLeft = FindClosestPoint(currentGroupCenter, listOfColumnIntersectionsLeft);
                columnClosestPointRight = FindClosestPoint(currentGroupCenter, listOfColumnIntersectionsRight);
                columnClosestPointUp = FindClosestPoint(currentGroupCenter, listOfColumnIntersectionsUp);
                columnClosestPointDown = FindClosestPoint(currentGroupCenter, listOfColumnIntersectionsDown);


                List<XYZ> finalPoints = new List<XYZ>();
                finalPoints.Add(wallClosestPointRight);
                finalPoints.Add(wallClosestPointLeft);
                finalPoints.Add(wallClosestPointUp);
                finalPoints.Add(wallClosestPointDown);
                finalPoints.Add(columnClosestPointRight);
                finalPoints.Add(columnClosestPointLeft);
                finalPoints.Add(columnClosestPointUp);
                finalPoints.Add(columnClosestPointDown);
                // Removes the no-hit placeholders, and any hit lying on the center. If nothing is
                // left, the next call returns the center unchanged.
                finalPoints.RemoveAll(point => point.IsAlmostEqualTo(currentGroupCenter));              
                XYZ newClosestPoint = FindClosestPoint(currentGroupCenter, finalPoints);
                // When the point is the unchanged center, it lies on all four probes and the first
                // argument, the +X probe, is returned. The sign then gets the -90° rotation.
                Line closestLine = FindLineContainingPoint(testLineRight, testLineLeft, testLineFront, testLineBack, newClosestPoint);

                
                // Only a point that came from one of the four column results is re-snapped. A wall
                // hit is used as it is.
                if (newClosestPoint != currentGroupCenter && (newClosestPoint == columnClosestPointLeft || newClosestPoint == columnClosestPointRight || newClosestPoint == columnClosestPointUp || newClosestPoint == columnClosestPointDown))
                {
                    Face closestFace = null;
                    double minDistance = double.MaxValue;

                    foreach (KeyValuePair<Face, XYZ> columnFace in columnFacesWithCenters)
                    {
                        Face face = columnFace.Key;
                        // Project can return null when a face cannot take the projection, and that
                        // face is then skipped.
                        IntersectionResult result = face.Project(newClosestPoint);

                        if (result != null && result.XYZPoint != null)
                        {
                            XYZ projection = result.XYZPoint;
                            double distance = projection.DistanceTo(newClosestPoint);

                            if (distance < minDistance)
                            {
                                minDistance = distance;
                                closestFace = face;
                            }
                        }
                    }
                    if (closestFace!= null)
                    {
                        XYZ centerFace = columnFacesWithCenters[closestFace];
                        // X and Y move to the nearest column face's UV-box center and Z is kept.
                        // For example, a hit at (5.0, 3.2, 9) with a face center at (5.0, 3.5, 4)
                        // gives (5.0, 3.5, 9).
                        newClosestPoint = new XYZ(centerFace.X , centerFace.Y, newClosestPoint.Z);
                    }

                }
                // Both dictionaries receive this exact object as key, which is what lets
                // PlaceFamilySymbols match each group to its line.
                newGroupsCentersWithTypesHeightCorrect[newClosestPoint] = groupCenters.Value;
                newCenterAndLineVector[newClosestPoint] = closestLine;

            }
            return newGroupsCentersWithTypesHeightCorrect;
        }
        /// <summary>
        /// Returns the point nearest to targetPoint, keeping the first one on ties. An empty list
        /// returns targetPoint itself, which callers treat as no hit. A null target throws
        /// ArgumentException.
        /// </summary>
        private XYZ FindClosestPoint(XYZ targetPoint, List<XYZ> points)
        {
            if (targetPoint == null)
            {
                throw new ArgumentException("Invalid input arguments. Error en function CorrectHorizontalPosOfThePoint. \n while changing the horizontal position of the point");
            }
            if (points.Count == 0)
            {
                return targetPoint;
            }

            double closestDistance = double.MaxValue;
            XYZ closestPoint = null;

            foreach (XYZ point in points)
            {
                double distance = targetPoint.DistanceTo(point);

                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    closestPoint = point;
                }
            }

            return closestPoint;
        }
        /// <summary>
        /// Returns the first line, in argument order, whose nearest point lies within 0.01 ft of
        /// the given point. Projection onto a bound line stays within its ends. A point on none of
        /// the lines yields null.
        /// </summary>
        public Line FindLineContainingPoint(Line line1, Line line2, Line line3, Line line4, XYZ point)
        {
            double tolerance = 0.01; // Tolerancia para la comparación de distancias

            XYZ line1ClosestPoint = line1.Project(point).XYZPoint;
            XYZ line2ClosestPoint = line2.Project(point).XYZPoint;
            XYZ line3ClosestPoint = line3.Project(point).XYZPoint;
            XYZ line4ClosestPoint = line4.Project(point).XYZPoint;

            if (point.DistanceTo(line1ClosestPoint) < tolerance)
            {
                return line1;
            }
            else if (point.DistanceTo(line2ClosestPoint) < tolerance)
            {
                return line2;
            }
            else if (point.DistanceTo(line3ClosestPoint) < tolerance)
            {
                return line3;
            }
            else if (point.DistanceTo(line4ClosestPoint) < tolerance)
            {
                return line4;
            }
            else
            {
                return null;
            }
        }
    }
}
