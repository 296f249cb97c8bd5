/*
 * Checks the export rules below the options window. Options builds a Settings value, Export runs
 * an Exporter straight into rules.garnolix in the test folder and reads it back through
 * JobTests.Content, and Template and Instance pick elements out of that content. Some tests build
 * a small project of their own with SampleModel in place of the sample tower, to control exactly
 * which shapes and connectors exist. Others call DesignInfoUtils and MathUtils directly, with
 * worked inputs whose expected outputs are traced in the comments.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RevitHost;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the export options, naming and the math.
    /// </summary>
    public class RuleTests : TestBase
    {
        /// <summary>
        /// Each named parameter feeds one slot of the Settings constructor. The defaults keep the
        /// whole scene with linked models, no geometry export and the default override patterns, so
        /// each test changes only what it checks.
        /// </summary>
        private static Settings Options(ElementsExportScope scope = ElementsExportScope.EntireScene, bool linked = true, bool geometry = false,
            string material = "??MATERIAL", string utility = "??UTILITY", string displayName = "*NOZZLE NO", string metaData = "",
            bool template = false, bool labels = false, bool equipment = false, bool exportPoc = false, bool elementIds = false, bool merge = false)
        {
            // The positional arguments not exposed as parameters stay fixed for every test.
            return new Settings(scope, true, geometry, linked, false, null, material, utility, displayName, metaData,
                template, labels, equipment, exportPoc, elementIds, merge, null, 0, null);
        }

        /// <summary>
        /// Exports as the options window does once its settings are made.
        /// </summary>
        private static XDocument Export(UIApplication revit, Settings settings)
        {
            // Takes the active view of the given document, as the command does.
            var exporter = new Exporter(revit.Application, revit.ActiveUIDocument, revit.ActiveUIDocument.Document.ActiveView);
            // The full path keeps the file in the test folder whatever folder the exporter works
            // from. Every call overwrites the same file, so each result is read before the next
            // export.
            Assert.Equal(Exporter.ExportStatus.SUCCESS, exporter.ExportToFile(Path.GetFullPath("rules.garnolix"), settings));
            exporter.Dispose();
            return JobTests.Content("rules.garnolix");
        }

        /// <summary>
        /// Single throws if no template name, or more than one, starts with the prefix, so each
        /// prefix must be unique in the content.
        /// </summary>
        private static XElement Template(XDocument content, string prefix)
        {
            return content.Descendants("template").Single(t => ((string)t.Attribute("name")).StartsWith(prefix));
        }

        private static XElement Instance(XDocument content, XElement template)
        {
            // Takes the first instance placed from the given template, matching its templateid to
            // the template's id.
            return content.Descendants("instance").First(i => (string)i.Attribute("templateid") == (string)template.Attribute("id"));
        }

        [Fact]
        public void Settings_LinkedModelsAndGridOnlyForTheScene_LabelsWinOverTemplate()
        {
            // Both display-name options are on here, and the assertions below expect labels to
            // take precedence.
            Settings scene = Options(template: true, labels: true);
            Settings selection = Options(ElementsExportScope.SelectedElements);

            // Linked models and the building grid follow the scene scope; a selection turns both
            // off even though linked models were requested.
            Assert.True(scene.IncludeLinkedModels && scene.ExportBuildingGrid);
            Assert.False(selection.IncludeLinkedModels || selection.ExportBuildingGrid);
            Assert.True(scene.LabelsFromDisplayName);
            Assert.False(scene.TemplateFromDisplayName);
            // An empty material pattern gives no key pattern at all, rather than an empty one.
            Assert.Null(Options(material: "").MaterialPropertyKeyPattern);
        }

        [Fact]
        public void LinkedModels_ComeOnlyWithTheSceneScope()
        {
            // The linked annex wall appears only when exporting the scene with linked models on;
            // turning linked models off or exporting a selection drops it.
            Assert.Contains("[Walls][Annex Wall]", Export(Sample(), Options()).ToString());
            Assert.DoesNotContain("Annex Wall", Export(Sample(), Options(linked: false)).ToString());
            Assert.DoesNotContain("Annex Wall", Export(Sample("Brick Wall"), Options(ElementsExportScope.SelectedElements)).ToString());
        }

        [Fact]
        public void OverridePatterns_TakeTheFirstMatchingOfSeveralWildcards()
        {
            // Patterns are separated by ";" and tried in turn. "NONE" matches no parameter here,
            // so the material comes from "?SMAT*", and "*NOZZLE*" supplies the tank's name T-101.
            XDocument content = Export(Sample(), Options(material: "NONE;?SMAT*", utility: "CW*", displayName: "*NOZZLE*"));
            XElement tank = Instance(content, Template(content, "[Process Tank]"));
            Assert.Equal("T-101", (string)tank.Attribute("name"));
            Assert.Contains("Stainless Steel", JobTests.Names(content, "material"));
            Assert.Contains("Cooling Water", JobTests.Names(content, "utility"));

            // Without a "*" these patterns must match a parameter name exactly, and "?" stands for
            // one character. None of them finds a parameter, so the name is empty and neither the
            // material nor the utility appears.
            content = Export(Sample(), Options(material: "SMAT", utility: "?UTILITY", displayName: "NOZZLE"));
            Assert.Equal(string.Empty, (string)Instance(content, Template(content, "[Process Tank]")).Attribute("name"));
            Assert.DoesNotContain("Stainless Steel", JobTests.Names(content, "material"));
            Assert.DoesNotContain("Cooling Water", JobTests.Names(content, "utility"));
        }

        [Fact]
        public void Options_MetadataElementIdsAndPocNames()
        {
            // The metadata keys are separated by ";". The element ID comes first, followed by one
            // entry for each matched key in the order the keys are given, and the last entry,
            // Weight, holds 350.
            XDocument content = Export(Sample(), Options(metaData: "Manu.*;Weight", elementIds: true, exportPoc: true));
            XElement tank = Instance(content, Template(content, "[Process Tank]"));
            Assert.Equal(new[] { "Element ID", "Manufacturer", "Weight" }, tank.Elements("meta").Select(m => (string)m.Attribute("name")));
            Assert.Equal("350", (string)tank.Elements("meta").Last().Attribute("value"));
            // The poc name comes from the default "*NOZZLE NO" pattern, while the instance's poc
            // takes T-101 as its display name.
            Assert.Equal("INLET NOZZLE NO", (string)Template(content, "[Process Tank]").Descendants("poc").Single().Attribute("name"));
            Assert.Equal("T-101", (string)tank.Descendants("poc").Single().Attribute("displayname"));
        }

        [Fact]
        public void Options_MergeAssemblyNestsTheLadderInItsTank()
        {
            // With merging on, the ladder becomes a nested component: it is placed inside the
            // tank's template rather than at the top level of the design.
            XDocument content = Export(Sample(), Options(merge: true));
            XElement ladder = Template(content, "[Tank Ladder]");
            Assert.Equal("1", (string)ladder.Attribute("nestedcomponent"));
            XElement nested = Template(content, "[Process Tank]").Element("instance");
            Assert.Equal((string)ladder.Attribute("id"), (string)nested.Attribute("templateid"));
            // No instance anywhere under the design may point at the ladder's template directly.
            Assert.DoesNotContain(content.Root.Element("design").Descendants("instance"), i => (string)i.Attribute("templateid") == (string)ladder.Attribute("id"));
        }

        [Fact]
        public void Options_DisplayNameGivesLabelsOrTemplates()
        {
            // Labels from display names become templates named after their size. Here labelsize is
            // 1.22 for a label of 1.22 m, and they are filed under a [LABELS] category.
            XDocument content = Export(Sample(), Options(labels: true));
            Assert.Equal("1.22", (string)Template(content, "LABEL [1.22m]").Attribute("labelsize"));
            Assert.Contains("[LABELS]", JobTests.Names(content, "category"));

            // With templates from display names, the display name T-101 is appended to the
            // template name.
            content = Export(Sample(), Options(template: true));
            Assert.NotNull(Template(content, "[Process Tank][Tank 2000L][W:1219mm L:1219mm H:1829mm][T-101]"));
        }

        [Fact]
        public void Options_GeometryAndGenericModelAsEquipment()
        {
            // Exporting geometry replaces the conceptual section, and the two pipes become
            // templates of their own.
            XDocument content = Export(Sample(), Options(geometry: true));
            Assert.Empty(content.Descendants("conceptuals"));
            Assert.Equal(2, JobTests.Names(content, "template").Count(name => name.StartsWith("[PipeCurves][Standard]")));

            // Generic models are marked componenttype 1 unless they are exported as equipment,
            // which gives 0.
            Assert.Equal("1", (string)Template(Export(Sample(), Options()), "[Process Tank]").Attribute("componenttype"));
            Assert.Equal("0", (string)Template(Export(Sample(), Options(equipment: true)), "[Process Tank]").Attribute("componenttype"));
        }

        /// <summary>
        /// Each tank's box runs from (-2,-2,0) to (2,2,6) ft. 4 ft is 1219.2 mm and 6 ft is 1828.8
        /// mm, which round to the W, L and H values in the name. Each connector sits at twice its
        /// direction plus 3 ft up in the tank's own frame.
        /// </summary>
        [Fact]
        public void TemplateNames_SameNameOtherShapeGetsNumberedSuffix()
        {
            Dictionary<string, Category> categories;
            Document document = SampleModel.NewProject("Tanks", out categories);
            // The third tank is the first one's shape placed elsewhere.
            foreach (var place in new[] { Tuple.Create(0.0, XYZ.BasisX), Tuple.Create(10.0, XYZ.BasisY), Tuple.Create(20.0, XYZ.BasisX) })
            {
                Transform at = Transform.Identity;
                at.Origin = new XYZ(place.Item1, 0, 0);
                FamilyInstance tank = SampleModel.NewFamilyInstance(document, categories["GenericModel"], "Process Tank", "Tank",
                    at, SampleModel.Box(new XYZ(-2, -2, 0), new XYZ(2, 2, 6), ElementId.InvalidElementId));
                tank.MEPModel = new MEPModel();
                SampleModel.NewConnector(tank, tank.MEPModel.ConnectorManager, Domain.DomainPiping, at.OfPoint(place.Item2 * 2 + new XYZ(0, 0, 3)), place.Item2, 0.1);
            }
            var application = new Autodesk.Revit.ApplicationServices.Application();
            application.Documents.Add(document);

            XDocument content = Export(new UIApplication(application, new UIDocument(document)), Options());
            string name = "[Process Tank][Tank][W:1219mm L:1219mm H:1829mm]";
            // The tanks along X share one shape, so the Y-facing tank alone gets the suffixed
            // name. That gives two templates for three instances.
            Assert.Equal(new[] { name, name + "[1]" }, content.Descendants("templates").Elements().Select(t => (string)t.Attribute("name")));
            Assert.Equal(3, content.Descendants("instance").Count());
        }

        [Fact]
        public void SelectionScope_WithNothingSelectedExportsNothing()
        {
            UIApplication revit = Sample();
            // With nothing selected, the selection scope finds no categories to offer and exports
            // no instances.
            Assert.Empty(new Exporter(revit.Application, revit.ActiveUIDocument, revit.ActiveUIDocument.Document.ActiveView).ScanCategories(ElementsExportScope.SelectedElements, false));
            Assert.Empty(Export(revit, Options(ElementsExportScope.SelectedElements)).Descendants("instance"));
        }

        [Fact]
        public void Library_SiblingSubcategoriesSameNamedRoomsAndWallsOfOtherShape()
        {
            UIApplication revit = Sample();
            Document document = revit.ActiveUIDocument.Document;
            Category walls = document.Settings.Categories.Single(c => c.Name == "Walls");
            // Two walls of one name, subcategory and extent, one a single face, the other two faces,
            // and a wall in a sibling subcategory.
            Func<double, double, Face> face = (bottom, top) => new Face(new[] { new XYZ(0, 40, bottom), new XYZ(10, 40, bottom), new XYZ(10, 40, top), new XYZ(0, 40, top) }, ElementId.InvalidElementId);
            // Both wall geometries span the same 10 × 10 ft extent at y = 40: one as a single
            // face, the other as two faces meeting at z = 5.
            var whole = new GeometryElement(new[] { face(0, 10) });
            var halves = new GeometryElement(new[] { face(0, 5), face(5, 10) });
            // Inner and Outer are sibling subcategories, each with Walls as its parent.
            var inner = new Category(new ElementId(9001), "Inner", walls);
            document.Add(new Wall { Name = "Fence", Category = inner, Geometry = whole });
            document.Add(new Wall { Name = "Fence", Category = inner, Geometry = halves });
            document.Add(new Wall { Name = "Screen", Category = new Category(new ElementId(9002), "Outer", walls), Geometry = whole });
            // A second room with the name of a room the sample already has.
            document.Add(new Autodesk.Revit.DB.Architecture.Room { Name = "Office", Category = document.Settings.Categories.Single(c => c.Name == "Rooms"),
                BoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, 15, 0), Max = new XYZ(15, 30, 10) } });

            XDocument content = Export(revit, Options());
            // Both rooms named Office are kept as areas.
            Assert.Equal(new[] { "Office", "Office", "Plant Room" }, JobTests.Names(content, "area"));
            string wallsId = (string)content.Descendants("category").Single(c => (string)c.Attribute("name") == "Walls").Attribute("id");
            // Inner and Outer are the only category names ending in "er", and both must be written
            // with the Walls category as their parent.
            Assert.All(content.Descendants("category").Where(c => ((string)c.Attribute("name")).EndsWith("er")), c => Assert.Equal(wallsId, (string)c.Attribute("parentid")));
            // Same name, subcategory and extent, but different faces, still gives two templates.
            Assert.Equal(2, JobTests.Names(content, "template").Count(name => name.StartsWith("[Inner][Fence]")));
        }

        [Fact]
        public void MergeAssembly_NestedInstancePocsPointAtTheirTemplatePocs()
        {
            // The ladder's template is written before the tank's, then after it.
            foreach (bool ladderFirst in new[] { true, false })
            {
                NestedLadderPocPointsAtItsTemplatePoc(ladderFirst);
            }
        }

        /// <summary>
        /// Every connector is created facing In, and only the nested ladder's connector is then
        /// turned Out. When ladderFirst is set, the free ladder placed at x = 0 is met first and
        /// supplies the ladder template.
        /// </summary>
        private static void NestedLadderPocPointsAtItsTemplatePoc(bool ladderFirst)
        {
            Dictionary<string, Category> categories;
            Document document = SampleModel.NewProject("Tanks", out categories);
            Func<string, double, FamilyInstance> place = (family, x) =>
            {
                Transform at = Transform.Identity;
                at.Origin = new XYZ(x, 0, 0);
                FamilyInstance instance = SampleModel.NewFamilyInstance(document, categories["GenericModel"], family, family, at,
                    SampleModel.Box(new XYZ(-1, -1, 0), new XYZ(1, 1, 2), ElementId.InvalidElementId));
                instance.MEPModel = new MEPModel();
                SampleModel.NewConnector(instance, instance.MEPModel.ConnectorManager, Domain.DomainPiping, at.OfPoint(new XYZ(1, 0, 1)), XYZ.BasisX, 0.1)
                    .Direction = FlowDirectionType.In;
                return instance;
            };
            // A ladder on its own, or none, then a tank with a ladder whose connector points out.
            if (ladderFirst)
            {
                place("Ladder", 0);
            }
            FamilyInstance tank = place("Tank", 10);
            FamilyInstance nested = place("Ladder", 10);
            // SuperComponent makes the second ladder part of the tank, so merging nests it in the
            // tank's template.
            nested.SuperComponent = tank;
            nested.MEPModel.ConnectorManager.Connectors.Cast<Connector>().Single().Direction = FlowDirectionType.Out;
            var application = new Autodesk.Revit.ApplicationServices.Application();
            application.Documents.Add(document);

            XDocument content = Export(new UIApplication(application, new UIDocument(document)), Options(merge: true));
            // The nested ladder's poc must refer to the poc of the ladder template by its id.
            XElement nestedPoc = Template(content, "[Tank]").Element("instance").Descendants("poc").Single();
            Assert.Equal((string)Template(content, "[Ladder]").Descendants("poc").Single().Attribute("id"), (string)nestedPoc.Attribute("templatepocid"));
            // Alone, the nested ladder describes the template itself and needs no override.
            Assert.Equal(ladderFirst ? "out" : null, (string)nestedPoc.Attribute("inout"));
        }

        /// <summary>
        /// Each array holds a connector's position (x, y, z), direction (x, y, z) and radius in
        /// feet. All connectors share one owner and one manager.
        /// </summary>
        private static List<Connector> Connectors(params double[][] ends)
        {
            var owner = new FamilyInstance();
            var manager = new ConnectorManager();
            return ends.Select(e => SampleModel.NewConnector(owner, manager, Domain.DomainPiping, new XYZ(e[0], e[1], e[2]), new XYZ(e[3], e[4], e[5]), e[6])).ToList();
        }

        /// <summary>
        /// Gives null when GetConceptualName rejects the connectors. The list is passed by ref
        /// because the call may reorder it.
        /// </summary>
        private static string ConceptualName(Exporter.ConceptualType type, int pocs, List<Connector> connectors)
        {
            string name;
            return DesignInfoUtils.GetConceptualName(connectors[0].Owner, ref connectors, type, true, pocs, out name) ? name : null;
        }

        [Fact]
        public void ConceptualNames_AndTheirValidation()
        {
            // Four ends 1 ft from the origin, facing outward, with a radius of 0.25 ft, and two
            // smaller ends with a radius of 0.125 ft.
            double[] west = { -1, 0, 0, -1, 0, 0, 0.25 }, east = { 1, 0, 0, 1, 0, 0, 0.25 }, north = { 0, 1, 0, 0, 1, 0, 0.25 }, south = { 0, -1, 0, 0, -1, 0, 0.25 };
            double[] eastSmall = { 1, 0, 0, 1, 0, 0, 0.125 }, northSmall = { 0, 1, 0, 0, 1, 0, 0.125 };

            // A radius of 0.25 ft is a diameter of 0.5 ft, and 0.5 × 304.8 gives 152.4 mm.
            Assert.Equal("Pipe 152.4 mm", ConceptualName(Exporter.ConceptualType.Pipe, 2, Connectors(west, east)));
            Assert.Equal("Cap [D]152.4 mm", ConceptualName(Exporter.ConceptualType.Cap, 1, Connectors(west)));
            // West and north ends meet at a right angle, giving the 90° angle.
            Assert.Equal("Elbow [D]152.4 mm[R]2D[A]90°", ConceptualName(Exporter.ConceptualType.Elbow, 2, Connectors(west, north)));
            // The ends lie 2 ft apart, and 2 × 304.8 = 609.6 mm gives [L]610mm. The smaller end,
            // 0.25 ft across or 76.2 mm, comes first as D1.
            Assert.Equal("Reducer [L]610mm[D1]76.2 mm[D2]152.4 mm", ConceptualName(Exporter.ConceptualType.Reducer, 2, Connectors(west, eastSmall)));
            // L1 spans west to east, 2 ft or 610 mm; L3 runs from the centre to the branch, 1 ft
            // or 305 mm.
            Assert.Equal("Tee [L1]610mm[L3]305mm[D1/D2]152.4 mm[D3]76.2 mm[A]90°[A]Center[W]false", ConceptualName(Exporter.ConceptualType.Tee, 3, Connectors(west, east, northSmall)));
            Assert.Equal("Cross [L1]610[L2]305[D1/D2]152.4 mm[D3/D4]152.4 mm[A1]90°[A2]90°[A]Center[W]false", ConceptualName(Exporter.ConceptualType.Cross, 4, Connectors(west, east, north, south)));

            // A round end of 0.5 ft diameter is larger than a 0.4 x 0.3 ft rectangular end, so the rectangular end comes first.
            List<Connector> roundToRectangle = Connectors(west, new double[] { 1, 0, 0, 1, 0, 0, 0 });
            roundToRectangle[1].Width = 0.4;
            roundToRectangle[1].Height = 0.3;
            string reducer;
            Assert.True(DesignInfoUtils.GetConceptualName(roundToRectangle[0].Owner, ref roundToRectangle, Exporter.ConceptualType.Reducer, true, 2, out reducer));
            Assert.Equal(ConnectorProfileType.Rectangular, roundToRectangle[0].Shape);

            // Each is rejected: a pipe needs two ends, an elbow's ends must not lie in line, a
            // reducer's ends must differ in size, a tee's straight run must share one size, and a
            // cross cannot have two ends facing the same way.
            Assert.Null(ConceptualName(Exporter.ConceptualType.Pipe, 2, Connectors(west)));
            Assert.Null(ConceptualName(Exporter.ConceptualType.Elbow, 2, Connectors(west, east)));
            Assert.Null(ConceptualName(Exporter.ConceptualType.Reducer, 2, Connectors(west, east)));
            Assert.Null(ConceptualName(Exporter.ConceptualType.Tee, 3, Connectors(west, north, eastSmall)));
            Assert.Null(ConceptualName(Exporter.ConceptualType.Cross, 4, Connectors(west, east, north, northSmall)));
        }

        [Fact]
        public void MathUtils_ClosestPointsEulerPlanesTransformsAndSizes()
        {
            XYZ p1, p2;
            // The line along X through the origin and the line along Y through (5,3,2) come
            // closest at x = 5: at (5,0,0) on the first line and (5,0,2) on the second.
            Assert.True(MathUtils.ClosestPoints(XYZ.Zero, XYZ.BasisX, new XYZ(5, 3, 2), XYZ.BasisY, out p1, out p2));
            Assert.True(p1.IsAlmostEqualTo(new XYZ(5, 0, 0)) && p2.IsAlmostEqualTo(new XYZ(5, 0, 2)));
            // Parallel lines have no single pair of closest points. The test expects false, with
            // the second point left at the second line's start.
            Assert.False(MathUtils.ClosestPoints(XYZ.Zero, XYZ.BasisX, XYZ.BasisY, XYZ.BasisX, out p1, out p2));
            Assert.True(p2.IsAlmostEqualTo(XYZ.BasisY));

            // A quarter turn about Z shows up as 90 in the first component, and a 30° turn about X
            // as 30 in the second.
            XYZ heading = MathUtils.ExtractEuler(Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2));
            XYZ attitude = MathUtils.ExtractEuler(Transform.CreateRotation(XYZ.BasisX, Math.PI / 6));
            Assert.True(heading.IsAlmostEqualTo(new XYZ(90, 0, 0)));
            Assert.True(attitude.IsAlmostEqualTo(new XYZ(0, 30, 0)));

            // A second component of 100 lies past 90, so it folds to 180 − 100 = 80 with the other
            // two components turned by 180, which describes the same rotation.
            XYZ euler = new XYZ(0, 100, 0);
            MathUtils.NormalizeEulerDegrees(ref euler);
            Assert.True(euler.IsAlmostEqualTo(new XYZ(180, 80, 180)));

            var plane = new Plane { Normal = XYZ.BasisZ, Origin = new XYZ(3, 4, 5) };
            // The plane lies at z = 5, so the point at z = 7 is 2 away, compared to 9 decimal
            // places, and snapping drops it straight down to z = 5.
            Assert.Equal(2, MathUtils.DistanceToPlane(new XYZ(1, 1, 7), plane), 9);
            Assert.True(MathUtils.SnapToPlane(new XYZ(1, 1, 7), plane).IsAlmostEqualTo(new XYZ(1, 1, 5)));

            // The transform moves the point (1,2,3) onto (5,5,5) and turns the X direction to face
            // -X.
            Transform turn = MathUtils.GetTransformFromToPositionDirection(new XYZ(1, 2, 3), XYZ.BasisX, new XYZ(5, 5, 5), -XYZ.BasisX);
            Assert.True(turn.OfPoint(new XYZ(1, 2, 3)).IsAlmostEqualTo(new XYZ(5, 5, 5)));
            Assert.True(turn.OfVector(XYZ.BasisX).IsAlmostEqualTo(-XYZ.BasisX));

            double? cm;
            // 5 ft 6 in is 66 in, and 66 × 2.54 = 167.64 cm; 1 1/2" is 1.5 × 2.54 = 3.81 cm.
            MathUtils.UnitConversion.ConvertSize("5 ft 6 in", out cm);
            Assert.Equal(167.64, cm.Value, 6);
            MathUtils.UnitConversion.ConvertSize("1 1/2\"", out cm);
            Assert.Equal(3.81, cm.Value, 6);
            // For "170cm" the test expects the returned text "5 ft 6 in" and no centimetre value.
            Assert.Equal("5 ft 6 in", MathUtils.UnitConversion.ConvertSize("170cm", out cm));
            Assert.Null(cm);
        }

        [Fact]
        public void UtilityAndMaterialNames()
        {
            // Without a display name, the name falls back to the second argument, or "undefined"
            // when both are null. The test expects no display name when the second argument is a
            // system name such as SupplyHydronic.
            Assert.Equal("SupplyAir", new Exporter.MyUtility(null, "SupplyAir").Name);
            Assert.Equal("undefined", new Exporter.MyUtility(null, null).Name);
            Assert.Null(new Exporter.MyUtility("Cooling Water", "SupplyHydronic").DisplayName);
            // Utilities with the same display name are expected to be equal even when their second
            // arguments differ.
            Assert.Equal(new Exporter.MyUtility("CW", "A"), new Exporter.MyUtility("CW", "B"));

            var grey = new Color(127, 127, 127);
            // A first argument of "default" gives way to the second as the name.
            Assert.Equal("Steel", new Exporter.MyMaterial("default", "Steel", grey, 0, false).Name);
            var pvc = new Exporter.MyMaterial("PVC", "DomainPiping Round", grey, 50, true);
            Assert.Equal("DomainPiping Round", pvc.DisplayName);
            // The two suffixes follow the last two arguments, and 50 gives an alpha of 0.5.
            Assert.Equal("PVC(flex)(transp)", pvc.ToString());
            Assert.Equal(0.5, pvc.Alpha);
            // Materials that differ only in colour must not be equal.
            Assert.NotEqual(pvc, new Exporter.MyMaterial("PVC", "DomainPiping Round", new Color(0, 0, 0), 50, true));
        }
    }
}
