/*
 * Drives the placement commands on in-memory models: lamps centred in 600 mm ceiling modules,
 * fixtures moved onto floor faces, and fire-protection signs grouped, lifted to a set height and
 * snapped to the nearest wall or column face. Steps that need a WPF window are not run; instead
 * each test calls the command's private steps through Host.Call in the order Execute would,
 * feeding each result into the next and supplying what the window would hand over. Shared helpers
 * build family types, elements with box geometry and a common sign scene. Lengths are in feet,
 * with millimetre inputs converted by 304.8 or 3.28084 / 1000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;

namespace ALBETRA.Tests
{
    public class PlacementTests
    {
        /// <summary>
        /// Decimal places used when comparing coordinates and rotations.
        /// </summary>
        private const int Precision = 6;

        /// <summary>
        /// Each call adds a new family, with an empty family document of its own, plus one type of
        /// the same name.
        /// </summary>
        private static FamilySymbol NewType(Document doc, BuiltInCategory category, string name) =>
            doc.AddElement(new FamilySymbol(doc.AddElement(new Family(name, Category.GetCategory(doc, category), new Document())), name));

        /// <summary>
        /// The element is added first and then given a box solid between the two corners; the same
        /// instance is returned so the caller can keep it.
        /// </summary>
        private static T WithBox<T>(Document doc, T element, XYZ min, XYZ max) where T : Element
        {
            doc.AddElement(element).SetGeometry(Solid.CreateBox(min, max));
            return element;
        }

        /// <summary>
        /// Only for elements placed at a point: any other location fails the cast.
        /// </summary>
        private static XYZ PointOf(Element element) => ((LocationPoint)element.Location).Point;

        [Fact]
        public void CeilingOrganizerCentresElementsInTheModulesOfHostAndLinkedCeilings()
        {
            Document doc = new Document();
            // The host ceiling's top face is z = 10 over x and y 0 to 20; the lamps below it sit
            // at z = 9.5.
            Ceiling hostCeiling = WithBox(doc, new Ceiling(), new XYZ(0, 0, 9), new XYZ(20, 20, 10));
            // Only the top face, which the module search reads: x 0 to 20 and y 40 to 60, with an
            // opening x 8 to 12, y 45 to 55, whose edge x = 12 is listed before its edge x = 8.
            XYZ[] outline = { new XYZ(0, 40, 10), new XYZ(20, 40, 10), new XYZ(20, 60, 10), new XYZ(0, 60, 10) };
            XYZ[] opening = { new XYZ(12, 55, 10), new XYZ(12, 45, 10), new XYZ(8, 45, 10), new XYZ(8, 55, 10) };
            Ceiling openCeiling = doc.AddElement(new Ceiling());
            // The solid holds just that one face, with the outline loop first and the opening loop
            // second.
            openCeiling.SetGeometry(new Solid(new[] { new PlanarFace(new[] { outline, opening }) }));
            Document linkDoc = new Document();
            Ceiling linkedCeiling = WithBox(linkDoc, new Ceiling(), new XYZ(0, 0, 9), new XYZ(20, 20, 10));
            // The linked ceiling is the host ceiling's twin, moved 100 ft along x by the link
            // transform.
            doc.AddElement(new RevitLinkInstance(linkDoc, Transform.CreateTranslation(new XYZ(100, 0, 0))));
            // A link with no document adds no ceiling, so only three are found.
            doc.AddElement(new RevitLinkInstance(null, Transform.Identity));
            FamilySymbol lampType = NewType(doc, BuiltInCategory.OST_ElectricalFixtures, "Lamp");
            FamilyInstance underHost = doc.AddElement(new FamilyInstance(lampType, new XYZ(4.7, 3, 9.5)));
            FamilyInstance underLink = doc.AddElement(new FamilyInstance(lampType, new XYZ(104.7, 3, 9.5)));
            FamilyInstance besideOpening = doc.AddElement(new FamilyInstance(lampType, new XYZ(14.7, 47, 9.5)));
            ALBETRA_CeilingCenter command = new ALBETRA_CeilingCenter();
            // 600 mm in feet, about 1.9685 ft: the module size the expected positions are counted
            // in.
            double step = 600 / 304.8;

            // Each ceiling maps to the transform of the link it came from; host ceilings map to
            // null.
            var ceilings = Host.Call<Dictionary<Element, Transform>>(command, "FindCeilingElementsIncludingNested", doc);
            Assert.Equal(new Element[] { hostCeiling, openCeiling, linkedCeiling }, ceilings.Keys);
            Assert.Null(ceilings[hostCeiling]);
            Assert.Equal(100, ceilings[linkedCeiling].Origin.X);
            // Selecting and pairing (GetElementCenters, ElementCeilingPair) name a WPF window: each
            // element is paired here with the ceiling above it, as the probe would pair it.
            var centers = new Dictionary<Element, XYZ>
            {
                [underHost] = Host.Call<XYZ>(command, "GetElementCenter", underHost),
                [underLink] = Host.Call<XYZ>(command, "GetElementCenter", underLink),
                [besideOpening] = Host.Call<XYZ>(command, "GetElementCenter", besideOpening)
            };
            var pairs = new Dictionary<Element, Element> { [underHost] = hostCeiling, [underLink] = linkedCeiling, [besideOpening] = openCeiling };
            // The offsets go straight to MoveElements; z stays at 9.5 in the assertions below.
            var offsets = Host.Call<Dictionary<Element, List<double>>>(command, "CalculateDistancesToCeiling", centers, pairs, ceilings, step);
            command.MoveElements(doc, offsets);

            // Worked example: x = 4.7 is 2.39 steps from the edge x = 0, so the lamp goes to the
            // middle of that third module, 2.5 × 1.9685 ≈ 4.92; y = 3 is 1.52 steps, giving 1.5 ×
            // 1.9685 ≈ 2.95.
            Assert.Equal(2.5 * step, PointOf(underHost).X, Precision);
            Assert.Equal(1.5 * step, PointOf(underHost).Y, Precision);
            Assert.Equal(9.5, PointOf(underHost).Z, Precision);
            // The linked lamp lands on the same module centre, shifted by the link's 100 ft.
            Assert.Equal(100 + 2.5 * step, PointOf(underLink).X, Precision);
            Assert.Equal(1.5 * step, PointOf(underLink).Y, Precision);
            // Counted from the nearest edge on each side: the opening's x = 12 and the outline's y = 40.
            Assert.Equal(12 + 1.5 * step, PointOf(besideOpening).X, Precision);
            // y = 47 is 7 ft, or 3.56 steps, past y = 40, giving 40 + 6.89 ≈ 46.89.
            Assert.Equal(40 + 3.5 * step, PointOf(besideOpening).Y, Precision);
        }

        [Fact]
        public void MagnetizedSurfaceFindsHostAndLinkedFloorsAndWritesTheCorrectedHeights()
        {
            Document doc = new Document();
            // Both floors' top faces are z = 0 in their own documents; the link raises the linked
            // one to z = 12.
            Floor hostFloor = WithBox(doc, new Floor(), new XYZ(0, 0, -1), new XYZ(20, 20, 0));
            Document linkDoc = new Document();
            Floor linkedFloor = WithBox(linkDoc, new Floor(), new XYZ(0, 0, -1), new XYZ(20, 20, 0));
            doc.AddElement(new RevitLinkInstance(linkDoc, Transform.CreateTranslation(new XYZ(0, 0, 12))));
            doc.AddElement(new RevitLinkInstance(null, Transform.Identity));
            FamilyInstance lamp = doc.AddElement(new FamilyInstance(NewType(doc, BuiltInCategory.OST_ElectricalFixtures, "Lamp"), new XYZ(3, 4, 5)));
            ALBETRA_Offset_Item_toSurface command = new ALBETRA_Offset_Item_toSurface();

            var floors = Host.Call<Dictionary<Element, Transform>>(command, "FindFloorElementsIncludingNested", doc);
            // The link with no document adds no floor.
            Assert.Equal(new Element[] { hostFloor, linkedFloor }, floors.Keys);
            Assert.Null(floors[hostFloor]);
            Assert.Equal(12, floors[linkedFloor].Origin.Z);
            // CorrectHeightOfThePoint names a WPF window: its result for the lamp, on the host
            // floor's face plus 300 mm, is handed on as it would hand it.
            XYZ corrected = new XYZ(3, 4, 300 * 3.28084 / 1000);
            Host.Call<object>(command, "CorrectElementsHeight", new Dictionary<ElementId, XYZ> { [lamp.Id] = corrected }, doc);

            // The lamp's location ends up holding the very XYZ instance handed in, not an equal
            // copy.
            Assert.Same(corrected, PointOf(lamp));
        }

        /// <summary>
        /// A floor, a wall along x = 0 and a column whose near face is x = 22 (its family's geometry
        /// holds a line too), in a model whose shared coordinates are not its internal ones, under
        /// a sign type whose order parameters all start at 9.
        /// </summary>
        private static (Document doc, FamilySymbol sign) SignScene()
        {
            // The active project location shifts shared coordinates by (30, -20, 5), so the
            // expected points, all internal, differ from their shared values.
            Document doc = new Document { ActiveProjectLocation = new ProjectLocation(Transform.CreateTranslation(new XYZ(30, -20, 5))) };
            WithBox(doc, new Floor(), new XYZ(-5, -5, -1), new XYZ(45, 45, 0));
            // The wall box spans x -1 to 0, so its face toward the devices is x = 0.
            WithBox(doc, new Wall { Category = Category.GetCategory(doc, BuiltInCategory.OST_Walls) }, new XYZ(-1, 0, 0), new XYZ(0, 40, 12));
            FamilyInstance column = doc.AddElement(new FamilyInstance(NewType(doc, BuiltInCategory.OST_StructuralColumns, "Column"), new XYZ(22.5, 20, 0)));
            // The column's geometry comes as an instance: a 1 by 2 ft box centred on (22.5, 20),
            // whose face toward the wall is x = 22, plus a line that has no faces.
            GeometryObject[] columnGeometry = { Solid.CreateBox(new XYZ(-0.5, -1, 0), new XYZ(0.5, 1, 12)), Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, 0, 12)) };
            column.SetGeometry(new GeometryInstance(columnGeometry, Transform.CreateTranslation(new XYZ(22.5, 20, 0))));
            FamilySymbol sign = NewType(doc, BuiltInCategory.OST_SecurityDevices, "Cartel");
            // Banderola is added first, so it is parameter 0 on each sign and Orders skips it.
            sign.InstanceParameters.Add(new Parameter("Banderola", 0));
            foreach (string order in new[] { "BocaIncendioEquipada", "AvisadorSonoro", "PulsadorAlarma", "ExtintorCo2", "ExtintorPolvo", "NoUsarCasoIncendio", "NoUtilizarCasoEmergencia" })
            {
                // Starting every order at 9 makes the 0s expected afterwards show that each slot
                // was written.
                sign.InstanceParameters.Add(new Parameter("Cartel_" + order + "_Orden", 9));
            }
            return (doc, sign);
        }

        private static FamilyInstance Device(Document doc, FamilySymbol type, XYZ point, string zone)
        {
            // The tests pass Parameters[0] of a device as the filter parameter, expecting it to be
            // this Zona.
            FamilyInstance device = doc.AddElement(new FamilyInstance(type, point));
            device.Parameters.Add(new Parameter("Zona", zone));
            return device;
        }

        /// <summary>
        /// The steps of IlluminationAndDrawInsert.Execute after its window, with the values the
        /// window hands over.
        /// </summary>
        private static void PlaceSigns(Document doc, List<List<Element>> lists, Parameter filter, string value, double alturaCartel, double radioAgrupacion, double alturaPiso, FamilySymbol sign, bool banderola)
        {
            IlluminationAndDrawInsert command = new IlluminationAndDrawInsert();
            // The lists are flattened for the filter but kept whole for grouping, which counts
            // devices per list.
            var devices = Host.Call<List<Element>>(command, "FilterPCIElementsByParameter", lists.SelectMany(list => list).ToList(), filter, value);
            var centers = Host.Call<Dictionary<Element, XYZ>>(command, "FindElementCenters", doc, devices);
            var groups = Host.Call<Dictionary<XYZ, List<int>>>(command, "SearchGroupsOfElementsPCI", centers, lists, alturaPiso, radioAgrupacion);
            var floors = Host.Call<Dictionary<Element, Transform>>(command, "FindFloorElementsIncludingNested", doc);
            // The sign height is given in millimetres, as the window would give it.
            var lifted = Host.Call<Dictionary<XYZ, List<int>>>(command, "CorrectHeightOfThePoint", floors, groups, alturaCartel);
            var columns = Host.Call<Dictionary<Element, Transform>>(command, "FindAllColumnIncludingNested", doc);
            var walls = Host.Call<Dictionary<Element, Transform>>(command, "FindAllWallsIncludingNested", doc);
            var columnFaces = Host.Call<Dictionary<Face, XYZ>>(command, "GetColumnFacesWithCenters", columns);
            var wallFaces = Host.Call<List<Face>>(command, "GetAllWallfaces", walls);
            // The last slot is the out argument of CorrectHorizontalPosOfThePoint; Host.Call
            // leaves its value in args, from where it is passed on to PlaceFamilySymbols.
            object[] args = { columnFaces, wallFaces, lifted, radioAgrupacion, null };
            var snapped = Host.Call<Dictionary<XYZ, List<int>>>(command, "CorrectHorizontalPosOfThePoint", args);
            Host.Call<object>(command, "PlaceFamilySymbols", snapped, args[4], sign, doc, banderola);
        }

        /// <summary>
        /// A sign's order values, after its first parameter Banderola, in the order the parameters
        /// were added.
        /// </summary>
        private static int[] Orders(Element sign) => sign.Parameters.Skip(1).Select(parameter => parameter.AsInteger()).ToArray();

        [Fact]
        public void PciSignsArePlacedOnePerGroupOnTheFloorSnappedToTheNearestFaceAndNumbered()
        {
            (Document doc, FamilySymbol sign) = SignScene();
            FamilySymbol alarm = NewType(doc, BuiltInCategory.OST_FireAlarmDevices, "Device");
            Element hose = Device(doc, alarm, new XYZ(2, 10, 4), "A");
            // Close to the hose but in zone B, so the filter on zone A drops it.
            Element otherZone = Device(doc, alarm, new XYZ(2.2, 10.2, 4), "B");
            Element sounder = Device(doc, alarm, new XYZ(3, 11, 4), "A");
            Element powder = Device(doc, alarm, new XYZ(20, 19.5, 4), "A");
            Element alone = Device(doc, alarm, new XYZ(10, 20, 4), "A");
            // By the expected order values each list has a slot of the same index: the hose list
            // 0, the sounder list 1, the powder list 4.
            var lists = new List<List<Element>> { new List<Element> { hose, otherZone }, new List<Element> { sounder }, new List<Element>(), new List<Element>(), new List<Element> { powder, alone } };

            // Sign 2000 mm up, grouping radius 1500 mm (4.92 ft), floor height 2800 mm, with
            // Banderola set.
            PlaceSigns(doc, lists, hose.Parameters[0], "A", 2000, 1500, 2800, sign, true);

            FamilyInstance[] signs = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Where(instance => instance.Symbol == sign).ToArray();
            Assert.Equal(3, signs.Length);
            // 2000 mm above the floor face at z = 0, about 6.56 ft; the devices' own z = 4 is not
            // kept.
            double height = 2000 * 3.28084 / 1000;
            // The hose and the sounder: on the wall face x = 0, facing it.
            Assert.True(PointOf(signs[0]).IsAlmostEqualTo(new XYZ(0, 10.5, height)), PointOf(signs[0]).ToString());
            // Worked example: hose (2, 10) and sounder (3, 11) are 1.41 ft apart and group at
            // their mean (2.5, 10.5); the wall face x = 0 is 2.5 ft away, within 4.92 ft, so the
            // sign moves to x = 0 and turns a quarter turn.
            Assert.Equal(Math.PI / 2, ((LocationPoint)signs[0].Location).Rotation, Precision);
            Assert.Equal(1, signs[0].Parameters[0].AsInteger());
            // The hose is first in the sign (1), the sounder second (2).
            Assert.Equal(new[] { 1, 2, 0, 0, 0, 0, 0 }, Orders(signs[0]));
            // The powder extinguisher: at the middle of the column's near face, facing it.
            Assert.True(PointOf(signs[1]).IsAlmostEqualTo(new XYZ(22, 20, height)), PointOf(signs[1]).ToString());
            // The powder's centre (20, 19.5) is 2.06 ft from the middle of the column face (22,
            // 20), within the radius; this sign turns the other way.
            Assert.Equal(-Math.PI / 2, ((LocationPoint)signs[1].Location).Rotation, Precision);
            Assert.Equal(new[] { 0, 0, 0, 0, 1, 0, 0 }, Orders(signs[1]));
            // A powder extinguisher alone, in line with the column but beyond the radius of it and of
            // the wall: its sign keeps its own X and Y.
            Assert.True(PointOf(signs[2]).IsAlmostEqualTo(new XYZ(10, 20, height)), PointOf(signs[2]).ToString());
        }

        [Fact]
        public void PciGroupsTakeDevicesWithinTheRadiusAndTheFloorHeightOfTheirSeed()
        {
            Document doc = new Document();
            FamilySymbol alarm = NewType(doc, BuiltInCategory.OST_FireAlarmDevices, "Device");
            Element seed = doc.AddElement(new FamilyInstance(alarm, new XYZ(0, 0, 0)));
            Element near = doc.AddElement(new FamilyInstance(alarm, new XYZ(1.5, 1.5, 0)));
            Element upstairs = doc.AddElement(new FamilyInstance(alarm, new XYZ(0, 0, 10)));
            Element far = doc.AddElement(new FamilyInstance(alarm, new XYZ(1.7, 0, 0)));
            var lists = new List<List<Element>> { new List<Element> { seed, upstairs }, new List<Element> { near, far }, new List<Element>(), new List<Element>(), new List<Element>() };
            var centers = new Dictionary<Element, XYZ> { [seed] = PointOf(seed), [near] = PointOf(near), [upstairs] = PointOf(upstairs), [far] = PointOf(far) };

            // 500 mm is 1.64 ft across, 2800 mm is 9.19 ft up.
            var groups = Host.Call<Dictionary<XYZ, List<int>>>(new IlluminationAndDrawInsert(), "SearchGroupsOfElementsPCI", centers, lists, 2800.0, 500.0);

            // Three groups: the seed with near, upstairs alone 10 ft up beyond the 9.19 ft floor
            // height, and far alone; near is 1.5 ft off on each axis (2.12 ft diagonally) yet
            // expected with the seed, while far, 1.7 ft off on x alone, is not.
            Assert.Equal(3, groups.Count);
            // A group's key is the mean of its members' centres: (0 + 1.5) / 2 = 0.75 on x and on
            // y.
            Assert.True(groups.Keys.First().IsAlmostEqualTo(new XYZ(0.75, 0.75, 0)));
            // Each value counts the group's devices per list: the seed comes from list 0 and near
            // from list 1.
            Assert.Equal(new[] { new[] { 1, 1, 0, 0, 0 }, new[] { 1, 0, 0, 0, 0 }, new[] { 0, 1, 0, 0, 0 } }, groups.Values.Select(types => types.ToArray()));
        }

        [Fact]
        public void PciClosestPointKeepsTheFirstOfEqualDistancesAndTheTargetWhenNoneIsHit()
        {
            IlluminationAndDrawInsert command = new IlluminationAndDrawInsert();
            XYZ target = new XYZ(0, 0, 0);
            XYZ first = new XYZ(2, 0, 0);

            // (2, 0, 0) and (0, -2, 0) are both 2 away; the first listed comes back as the same
            // instance.
            Assert.Same(first, Host.Call<XYZ>(command, "FindClosestPoint", target, new List<XYZ> { first, new XYZ(0, -2, 0), new XYZ(3, 0, 0) }));
            // With no candidates the target itself comes back.
            Assert.Same(target, Host.Call<XYZ>(command, "FindClosestPoint", target, new List<XYZ>()));
        }

        [Fact]
        public void PciDeviceWithoutLocationStopsTheRunNoSignTypePlacesNothingAndAMissingOrderParameterIsLeftOut()
        {
            (Document doc, FamilySymbol sign) = SignScene();
            Element placed = Device(doc, NewType(doc, BuiltInCategory.OST_FireAlarmDevices, "Device"), new XYZ(2, 10, 4), "A");
            // An instance of the sign type with no location, listed beside the placed device.
            Element unplaced = doc.AddElement(new FamilyInstance(sign, XYZ.Zero) { Location = null });
            var lists = new List<List<Element>> { new List<Element> { placed, unplaced }, new List<Element>(), new List<Element>(), new List<Element>(), new List<Element>() };
            int before = new FilteredElementCollector(doc).Count();

            // Finding centres stops at it with an exception whose message starts with error_1.
            Exception stop = Assert.Throws<Exception>(() => Host.Call<object>(new IlluminationAndDrawInsert(), "FindElementCenters", doc, lists[0]));
            Assert.StartsWith("error_1", stop.Message);
            // With a null sign type the whole chain runs on the placed device alone and adds no
            // element.
            PlaceSigns(doc, lists.Select(list => list.Take(1).ToList()).ToList(), placed.Parameters[0], "A", 2000, 1500, 2800, null, false);
            Assert.Equal(before, new FilteredElementCollector(doc).Count());

            // A sign type without the alarm button's order parameter still gets the other six.
            sign.InstanceParameters.RemoveAll(parameter => parameter.Definition.Name == "Cartel_PulsadorAlarma_Orden");
            PlaceSigns(doc, lists.Select(list => list.Take(1).ToList()).ToList(), placed.Parameters[0], "A", 2000, 1500, 2800, sign, false);
            // The unplaced instance is of the same type, so it is excluded to find the one new
            // sign.
            FamilyInstance placedSign = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>().Single(instance => instance.Symbol == sign && instance != unplaced);
            // Six values remain, with the hose's slot still first.
            Assert.Equal(new[] { 1, 0, 0, 0, 0, 0 }, Orders(placedSign));
        }
    }
}
