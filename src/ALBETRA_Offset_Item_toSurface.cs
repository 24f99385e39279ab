/*
 * Moves selected point-based family instances vertically so each sits a given offset from a floor
 * surface straight above or below it, searching floors in this model and in loaded links. Execute
 * shows the control modally and, if its button was pressed, passes the offset in millimetres and
 * the floor/ceiling mode to RunProgram. RunProgram gathers the instances' location points,
 * FindFloorElementsIncludingNested pairs each floor with its link transform,
 * CorrectHeightOfThePoint crosses a vertical segment through each point with the floor faces and
 * picks a target height, and CorrectElementsHeight writes the new points in one transaction.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ALBETRA
{
    [Transaction(TransactionMode.Manual)]
    public class ALBETRA_Offset_Item_toSurface : IExternalCommand
    {
        public double offset_value { get; set; }
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            UIDocument uiDoc = commandData.Application.ActiveUIDocument;
            ALBETRA_Offset_Item_toSurface_UserControl usercontrol = new ALBETRA_Offset_Item_toSurface_UserControl();
            ALBETRA_00_UniversalSimpleMainWindow mainWindow = new ALBETRA_00_UniversalSimpleMainWindow(usercontrol, 400, 260);
            mainWindow.ShowDialog();
            // False means ceiling mode (the highest crossing above or below), true means floor
            // mode (the crossing nearest the point's own height).
            bool chosenTypeFloor = usercontrol.chosenTypeFloor;
            offset_value = usercontrol.offset_value;
            // Nothing moves unless the control's button closed the dialog.
            if (usercontrol.userButtonPressed)
            {
                RunProgram(offset_value, uiDoc, chosenTypeFloor);
            }
            return Result.Succeeded;
        }
        /// <summary>
        /// Maps each floor to the transform that places it in host coordinates: null for floors of
        /// this document, and the link instance's total transform for floors inside a loaded link.
        /// </summary>
        private Dictionary<Element, Transform> FindFloorElementsIncludingNested(Document doc)
        {
            Dictionary<Element, Transform> floorElementsTransform = new Dictionary<Element, Transform>();

            FilteredElementCollector floorCollector = new FilteredElementCollector(doc);
            floorCollector.OfClass(typeof(Floor));

            foreach (var floorElement in floorCollector)
            {
                floorElementsTransform[floorElement] = null;
            }

            // Iterate through linked documents
            var linkedDocumentsIds = new FilteredElementCollector(doc).OfClass(typeof(RevitLinkInstance)).ToElementIds();
            foreach (var linkedDocId in linkedDocumentsIds)
            {
                if (linkedDocId == null) continue;

                var linkInstance = doc.GetElement(linkedDocId) as RevitLinkInstance;
                if (linkInstance == null) continue;

                // GetLinkDocument gives null for an unloaded link, and such links are skipped.
                var linkDoc = linkInstance.GetLinkDocument();
                Transform trLink = linkInstance.GetTotalTransform();
                if (linkDoc != null)
                {
                    foreach (Floor floorElement in new FilteredElementCollector(linkDoc).OfClass(typeof(Floor)))
                    {
                        floorElementsTransform[floorElement] = trLink;
                    }
                }
            }
            return floorElementsTransform;
        }


        // MOVE THE CHOSEN ELEMENTS WITH OFFSET
        private Dictionary<ElementId, XYZ> CorrectHeightOfThePoint(Dictionary<Element, Transform> floorElementsTransform, Dictionary<ElementId, XYZ> elementAndElementCenterMap, double offsetValueMM, bool chosenTypeFloor)
            {
                // For each point, collects where a vertical segment through it crosses floor
                // faces, picks one crossing by mode, and stores a new point at that height plus
                // the offset; points with no crossing are reported and left out of the result.
                Dictionary<ElementId, XYZ> elementsCentersWithTypesHeightCorrect = new Dictionary<ElementId, XYZ>();
                // Converts millimetres to feet, Revit's internal length unit: 150 mm × 3.28084 /
                // 1000 ≈ 0.492 ft.
                double offsetValueFT = offsetValueMM * 3.28084 / 1000 ;

            List<ElementId> uncorrectedElementsIds = new List<ElementId>();

            foreach (var elementPoint in elementAndElementCenterMap)
                {
                    XYZ pointElement = elementPoint.Value;
                    ElementId pointElementId = elementPoint.Key;


                // Create a vertical line segment 
                Line lineSegment = Line.CreateBound(new XYZ(pointElement.X, pointElement.Y, pointElement.Z - 5000),  new XYZ(pointElement.X, pointElement.Y, pointElement.Z + 5000));

                // Intersection list
                List<XYZ> intersectionPoints = new List<XYZ>();

                // Iterate over the floor elements and their transforms:
                XYZ intersectionPoint = null;

                // Every floor is tested for every point, so the work grows with points × floors ×
                // faces.
                foreach (var floorElement in floorElementsTransform)
                {
                    Element element = floorElement.Key;
                    Transform trFloorElement = floorElement.Value;

                    // Only Solid objects at the top level of the default geometry are tested;
                    // other geometry objects in the result are passed over.
                    GeometryElement geometryElement = element.get_Geometry(new Options());

                    foreach (GeometryObject geomObj in geometryElement)
                    {
                        if (geomObj is Solid solid)
                        {


                            // If it's not an element of the link, the solid itself can be analyzed
                            if (trFloorElement == null)
                            {
                                foreach (Face face in solid.Faces)
                                {
                                    IntersectionResultArray faceResultArray;
                                    SetComparisonResult result = face.Intersect(lineSegment, out faceResultArray);

                                    if (result == SetComparisonResult.Overlap)
                                    {
                                        foreach (IntersectionResult iResult in faceResultArray)
                                        {
                                            intersectionPoints.Add(iResult.XYZPoint);
                                            // The break keeps only the first intersection result
                                            // of each face.
                                            break;
                                        }
                                    }
                                }
                            }


                            // The element is from the link and its solid must be transformed
                            else
                            {
                                // Link solids are moved into host coordinates so they can be
                                // compared with the segment, which is built from host points.
                                Solid trSolid = SolidUtils.CreateTransformed(solid, trFloorElement);

                                foreach (Face face in trSolid.Faces)
                                {
                                    IntersectionResultArray faceResultArray;
                                    SetComparisonResult result = face.Intersect(lineSegment, out faceResultArray);

                                    if (result == SetComparisonResult.Overlap)
                                    {
                                        foreach (IntersectionResult iResult in faceResultArray)
                                        {
                                            intersectionPoints.Add(iResult.XYZPoint);
                                            break;
                                        }
                                    }
                                }
                            }
                            }
                        }
                    }

                    // Identify the most high point for ceiling selection and the closest one for other elements.
                    if (intersectionPoints.Count > 0 & !chosenTypeFloor)
                    {
                        // get the most height position for each selected element
                        intersectionPoint = intersectionPoints[0];
                        // Ceiling mode takes the highest crossing regardless of the point's
                        // height: crossings at Z 0, 3 and 10 ft give 10.
                        foreach (XYZ pointZ in intersectionPoints)
                        {
                            if (pointZ.Z > intersectionPoint.Z)
                            {
                                intersectionPoint = pointZ;
                            }
                        }
                    }
                    if (intersectionPoints.Count > 0 & chosenTypeFloor)
                    {
                        // get the closest position for each selected element
                        double minDistance = 10000000000000000000;
                        // Floor mode takes the crossing nearest in Z to the point: a point at Z 4
                        // with crossings at 0, 3 and 10 ft gets 3; on a tie the first one found
                        // stays, because the test is strict.
                        foreach (XYZ pointZ in intersectionPoints)
                        {
                            if (Math.Abs(pointZ.Z - pointElement.Z) < minDistance)
                            {
                                intersectionPoint = pointZ;
                                minDistance = Math.Abs(pointZ.Z - pointElement.Z);
                            }
                        }
                    }

                    // Not count is analyzed if did not find any intersetion. Save its ids
                    if (intersectionPoints.Count == 0)
                    {
                        // These elements keep their position because they are not added to the
                        // returned map.
                        uncorrectedElementsIds.Add(pointElementId);
                    }
                    else if (intersectionPoints.Count > 0)
                        {
                            // X and Y are kept and only Z changes: a crossing at Z 10 ft with a
                            // 150 mm offset gives Z ≈ 10.492 ft.
                            XYZ newPointCenterElementCorrectHeight = new XYZ(pointElement.X, pointElement.Y, intersectionPoint.Z + offsetValueFT);
                            elementsCentersWithTypesHeightCorrect[elementPoint.Key] = newPointCenterElementCorrectHeight;
                        }

                    }

            // Show message about identified objects
            if (uncorrectedElementsIds.Count > 0)
            {
                // The report is non-modal and appears before the other elements are moved.
                ALBETRA_00_Small_Message_Window smw = new ALBETRA_00_Small_Message_Window("Those elements don´t have any floor bellow or above(id):\n" + string.Join("\n", uncorrectedElementsIds));
                smw.Show();
                smw.Activate();
            }
            return elementsCentersWithTypesHeightCorrect;
            }

        // MOVE THE CHOSEN ELEMENTSS

        private void CorrectElementsHeight(Dictionary<ElementId, XYZ> elementsCentersWithTypesHeightCorrect, Document doc)
        {
            // Writes every computed point in one transaction by setting the LocationPoint of each
            // FamilyInstance; the map only holds ids that RunProgram found to be family instances
            // with a point location.
            using (Transaction t = new Transaction(doc, "Move the elements to the floor"))
            {
                t.Start();
                foreach (var element in elementsCentersWithTypesHeightCorrect)
                {
                    ElementId elementId = element.Key;
                    XYZ correctedCenter = element.Value;

                    FamilyInstance thisInstance = doc.GetElement(elementId) as FamilyInstance;
                    LocationPoint thisLocation = (thisInstance.Location as LocationPoint);
                    thisLocation.Point = correctedCenter;
                }
                t.Commit();
            }
        }


        // PROHGRAM RUN METHOD ---------------------------------------------------------------------
        public void RunProgram(double offsetValue, UIDocument uiDoc, bool chosenTypeFloor)
        {
            // Takes the offset in millimetres; the conversion to feet happens in
            // CorrectHeightOfThePoint.
            Document doc = uiDoc.Document;

            // SELECT THE CHOSEN ELEMENTS
            ICollection<ElementId> selectedIds = uiDoc.Selection.GetElementIds();
            // The message does not end the run: with nothing selected the loops below find no
            // elements and the transaction commits without moves.
            if (selectedIds.Count == 0)
            {
                ALBETRA_00_Small_Message_Window smw = new ALBETRA_00_Small_Message_Window("Please, select objects to offset");
                smw.Show();
                smw.Activate();
            }
            // GET THE ELEMENTS TYPES CENTER POINTS

            Dictionary<ElementId, XYZ> elementAndElementCenterMap = new Dictionary<ElementId, XYZ>();

            foreach (ElementId elementId in selectedIds)
            {
                Element element = doc.GetElement(elementId);

                // Selected elements that are not family instances with a point location are
                // ignored without being reported.
                if (element is FamilyInstance familyInstance)
                {
                    LocationPoint locationPoint = familyInstance.Location as LocationPoint;
                    if (locationPoint != null)
                    {
                        XYZ typeCenter = locationPoint.Point;
                        elementAndElementCenterMap[elementId] = typeCenter;
                    }
                }
            }

            // FIDN THE FLOOR ELEMENTS

            Dictionary<Element, Transform> floorElementsTransform = FindFloorElementsIncludingNested(doc);
            Dictionary<ElementId, XYZ> elementsCentersWithTypesHeightCorrect = CorrectHeightOfThePoint(floorElementsTransform, elementAndElementCenterMap, offsetValue, chosenTypeFloor);


            // MOVE THE CHOSEN ELEMENTS

            CorrectElementsHeight(elementsCentersWithTypesHeightCorrect, doc);
        }
    }
}
