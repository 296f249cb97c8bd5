// Stands in for a Revit model: puts together, on the Revit stand-in, a small project that gives
// each export option something to work on.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace RevitHost
{
    public static class SampleModel
    {
        public static UIApplication Open(bool familyDocument)
        {
            var application = new Autodesk.Revit.ApplicationServices.Application();
            Document document = familyDocument ? new Document("Sample Family", "Sample Family.rfa", true) : BuildProject(application);
            application.Documents.Insert(0, document);
            return new UIApplication(application, new UIDocument(document));
        }

        /// <summary>
        /// A document with its active view, one material and the categories the sample uses.
        /// </summary>
        public static Document NewProject(string title, out Dictionary<string, Category> categories)
        {
            var document = new Document(title, title + ".rvt", false);
            document.ActiveView = document.Add(new View { Name = "Level 1", ViewSpecific = true });
            categories = new Dictionary<string, Category>();
            foreach (BuiltInCategory id in Enum.GetValues(typeof(BuiltInCategory)).Cast<BuiltInCategory>().Where(c => c != BuiltInCategory.INVALID))
            {
                // Names are the enum names without their first four characters, so keys such as
                // PipeCurves or MEPSpaces, not Revit's display names such as Pipes or Spaces.
                var category = new Category(id, id.ToString().Substring(4));
                categories.Add(category.Name, category);
                document.Settings.Categories.Add(category);
            }
            return document;
        }

        public static Material NewMaterial(Document document, string name, byte red, byte green, byte blue)
        {
            return document.Add(new Material { Name = name, Color = new Color(red, green, blue) });
        }

        /// <summary>
        /// A box solid from min to max, all faces of one material.
        /// </summary>
        public static GeometryElement Box(XYZ min, XYZ max, ElementId materialId)
        {
            Func<double, double, double, XYZ> at = (x, y, z) => new XYZ(x == 0 ? min.X : max.X, y == 0 ? min.Y : max.Y, z == 0 ? min.Z : max.Z);
            var corners = new[]
            {
                new[] { at(0, 0, 0), at(0, 1, 0), at(1, 1, 0), at(1, 0, 0) }, new[] { at(0, 0, 1), at(1, 0, 1), at(1, 1, 1), at(0, 1, 1) },
                new[] { at(0, 0, 0), at(1, 0, 0), at(1, 0, 1), at(0, 0, 1) }, new[] { at(0, 1, 0), at(0, 1, 1), at(1, 1, 1), at(1, 1, 0) },
                new[] { at(0, 0, 0), at(0, 0, 1), at(0, 1, 1), at(0, 1, 0) }, new[] { at(1, 0, 0), at(1, 1, 0), at(1, 1, 1), at(1, 0, 1) }
            };
            return new GeometryElement(new[] { new Solid(corners.Select(face => new Face(face, materialId))) });
        }

        /// <summary>
        /// An end connector at origin whose BasisZ points along direction, out of the owner.
        /// </summary>
        public static Connector NewConnector(Element owner, ConnectorManager manager, Domain domain, XYZ origin, XYZ direction, double radius)
        {
            XYZ z = direction.Normalize();
            XYZ x = (Math.Abs(z.Z) < 0.9 ? XYZ.BasisZ : XYZ.BasisX).CrossProduct(z).Normalize();
            Transform frame = Transform.Identity;
            frame.Origin = origin; frame.BasisZ = z; frame.BasisX = x; frame.BasisY = z.CrossProduct(x);
            var connector = new Connector(owner, domain, radius > 0 ? ConnectorProfileType.Round : ConnectorProfileType.Rectangular, frame) { Radius = radius };
            manager.Connectors.Insert(connector);
            return connector;
        }

        /// <summary>
        /// A round pipe from start to end with its two end connectors.
        /// </summary>
        public static Pipe NewPipe(Document document, Category category, XYZ start, XYZ end, double radius, Material material, MEPSystem system)
        {
            var pipe = document.Add(new Pipe { Name = "Standard", Category = category });
            pipe.Parameters.Add(new Parameter("Material", material.Id));
            XYZ r = new XYZ(radius, radius, radius);
            // The pipe body is an axis-aligned box padded by the radius on every side, not the
            // cylinder Revit gives a round pipe; pipe1 from (5,5,8) to (15,5,8) with radius 0.25
            // spans (4.75,4.75,7.75) to (15.25,5.25,8.25).
            pipe.Geometry = Box(new XYZ(Math.Min(start.X, end.X), Math.Min(start.Y, end.Y), Math.Min(start.Z, end.Z)) - r,
                new XYZ(Math.Max(start.X, end.X), Math.Max(start.Y, end.Y), Math.Max(start.Z, end.Z)) + r, material.Id);
            foreach (var end1 in new[] { new[] { start, start - end }, new[] { end, end - start } })
            {
                Connector connector = NewConnector(pipe, pipe.ConnectorManager, Domain.DomainPiping, end1[0], end1[1], radius);
                connector.PipeSystemType = PipeSystemType.SupplyHydronic;
                connector.MEPSystem = system;
            }
            return pipe;
        }

        public static FamilyInstance NewFamilyInstance(Document document, Category category, string familyName, string typeName, Transform transform, GeometryElement symbolGeometry)
        {
            var symbol = document.Add(new FamilySymbol { Name = typeName, Family = document.Add(new Family { Name = familyName }) });
            return document.Add(new FamilyInstance
            {
                Name = typeName, Category = category, Symbol = symbol, TypeId = symbol.Id, Transform = transform,
                Geometry = new GeometryElement(new[] { new GeometryInstance(symbolGeometry, transform) })
            });
        }

        private static Document BuildProject(Autodesk.Revit.ApplicationServices.Application application)
        {
            Dictionary<string, Category> categories;
            Document document = NewProject("Sample Tower", out categories);
            Material concrete = NewMaterial(document, "Concrete", 160, 160, 160);
            Material brick = NewMaterial(document, "Brick", 170, 80, 60);
            Material steel = NewMaterial(document, "Carbon Steel", 90, 90, 100);
            categories["Floors"].Material = concrete;

            // Building grid: two stories and two perpendicular pairs of line grids.
            foreach (var level in new[] { Tuple.Create("Level 1", 0.0), Tuple.Create("Level 2", 12.0) })
            {
                document.Add(new Level { Name = level.Item1, Elevation = level.Item2, Category = categories["Levels"] })
                    .Parameters.Add(new Parameter("Building Story", 1, BuiltInParameter.LEVEL_IS_BUILDING_STORY));
            }
            foreach (var grid in new[] { Tuple.Create("A", 0.0, true), Tuple.Create("B", 30.0, true), Tuple.Create("1", 0.0, false), Tuple.Create("2", 30.0, false) })
            {
                XYZ start = grid.Item3 ? new XYZ(grid.Item2, -5, 0) : new XYZ(-5, grid.Item2, 0);
                XYZ end = grid.Item3 ? new XYZ(grid.Item2, 35, 0) : new XYZ(35, grid.Item2, 0);
                document.Add(new Grid { Name = grid.Item1, Category = categories["Grids"], Curve = new Line(start, end), Extents = new Outline(new XYZ(-5, -5, -10), new XYZ(35, 35, 40)) });
            }
            document.Add(new Room { Name = "Office", Category = categories["Rooms"], BoundingBox = new BoundingBoxXYZ { Min = new XYZ(0, 0, 0), Max = new XYZ(15, 15, 10) } });
            document.Add(new Space { Name = "Plant Room", Category = categories["MEPSpaces"], BoundingBox = new BoundingBoxXYZ { Min = new XYZ(15, 0, 0), Max = new XYZ(30, 15, 10) } });

            document.Add(new Wall { Name = "Brick Wall", Category = categories["Walls"], Geometry = Box(new XYZ(0, -0.5, 0), new XYZ(30, 0, 10), brick.Id) });
            document.Add(new Floor { Name = "Slab", Category = categories["Floors"], Geometry = Box(new XYZ(0, 0, -1), new XYZ(30, 30, 0), ElementId.InvalidElementId) });

            // Piping: pipe, elbow, pipe, equipment, in one system; the pipe sizes differ from nominal.
            var system = document.Add(new MEPSystem { Name = "Chilled Water Supply" });
            var segment = document.Add(new Segment { MaterialId = steel.Id });
            segment.Sizes.Add(new MEPSize(0.5, 0.45, 0.55, true));
            Pipe pipe1 = NewPipe(document, categories["PipeCurves"], new XYZ(5, 5, 8), new XYZ(15, 5, 8), 0.25, steel, system);
            Pipe pipe2 = NewPipe(document, categories["PipeCurves"], new XYZ(16, 6, 8), new XYZ(16, 12, 8), 0.25, steel, system);
            Transform at = Transform.Identity;
            at.Origin = new XYZ(16, 5, 8);
            FamilyInstance elbow = NewFamilyInstance(document, categories["PipeFitting"], "Elbow", "Standard", at, Box(new XYZ(-1, -0.25, -0.25), new XYZ(0.25, 1, 0.25), steel.Id));
            elbow.MEPModel = new MechanicalFitting { PartType = PartType.Elbow };
            at = Transform.Identity;
            at.Origin = new XYZ(16, 13, 8);
            FamilyInstance pump = NewFamilyInstance(document, categories["MechanicalEquipment"], "Pump", "Inline Pump", at, Box(new XYZ(-1, -1, -1), new XYZ(1, 1, 1), steel.Id));
            pump.MEPModel = new MechanicalEquipment();
            var ends = new List<Connector>(pipe1.ConnectorManager.Connectors.Skip(1));
            ends.Add(NewConnector(elbow, elbow.MEPModel.ConnectorManager, Domain.DomainPiping, new XYZ(15, 5, 8), -XYZ.BasisX, 0.25));
            ends.Add(NewConnector(elbow, elbow.MEPModel.ConnectorManager, Domain.DomainPiping, new XYZ(16, 6, 8), XYZ.BasisY, 0.25));
            ends.AddRange(pipe2.ConnectorManager.Connectors);
            ends.Add(NewConnector(pump, pump.MEPModel.ConnectorManager, Domain.DomainPiping, new XYZ(16, 12, 8), -XYZ.BasisY, 0.25));
            for (int i = 0; i < ends.Count; i += 2)
            {
                ends[i].MEPSystem = ends[i + 1].MEPSystem = system;
                ends[i].PipeSystemType = ends[i + 1].PipeSystemType = PipeSystemType.SupplyHydronic;
                ends[i].ConnectTo(ends[i + 1]);
            }

            // A rectangular duct and a flex pipe with points.
            var duct = document.Add(new Duct { Name = "Rectangular Duct", Category = categories["DuctCurves"], Geometry = Box(new XYZ(0, 19.5, 8.75), new XYZ(10, 20.5, 9.25), ElementId.InvalidElementId) });
            foreach (XYZ direction in new[] { -XYZ.BasisX, XYZ.BasisX })
            {
                Connector connector = NewConnector(duct, duct.ConnectorManager, Domain.DomainHvac, new XYZ(direction.X > 0 ? 10 : 0, 20, 9), direction, 0);
                connector.Width = 1; connector.Height = 0.5; connector.DuctSystemType = DuctSystemType.SupplyAir;
            }
            var flex = document.Add(new FlexPipe { Name = "Flex Pipe", Category = categories["FlexPipeCurves"], Geometry = Box(new XYZ(20, 4.9, 7.9), new XYZ(24, 6.1, 8.1), ElementId.InvalidElementId) });
            flex.Points = new[] { new XYZ(20, 5, 8), new XYZ(22, 6, 8), new XYZ(24, 5, 8) };
            NewConnector(flex, flex.ConnectorManager, Domain.DomainPiping, new XYZ(20, 5, 8), -XYZ.BasisX, 0.1);
            NewConnector(flex, flex.ConnectorManager, Domain.DomainPiping, new XYZ(24, 5, 8), XYZ.BasisX, 0.1);

            // A generic model turned by 90 degrees, with a nozzle, the parameters the form's
            // default patterns match, and a nested ladder.
            at = Transform.CreateRotation(XYZ.BasisZ, Math.PI / 2);
            at.Origin = new XYZ(25, 25, 0);
            FamilyInstance tank = NewFamilyInstance(document, categories["GenericModel"], "Process Tank", "Tank 2000L", at, Box(new XYZ(-2, -2, 0), new XYZ(2, 2, 6), steel.Id));
            tank.MEPModel = new MEPModel();
            Connector nozzle = NewConnector(tank, tank.MEPModel.ConnectorManager, Domain.DomainPiping, at.OfPoint(new XYZ(2, 0, 3)), at.OfVector(XYZ.BasisX), 0.1);
            nozzle.Description = "INLET NOZZLE NO";
            foreach (var parameter in new[] { Tuple.Create("PSMATERIAL", "Stainless Steel"), Tuple.Create("CWUTILITY", "Cooling Water"), Tuple.Create("INLET NOZZLE NO", "T-101"),
                Tuple.Create("Service", "Tank - 2.4m"), Tuple.Create("Manufacturer", "Acme Vessels"), Tuple.Create("Mark", "T1") })
            {
                tank.Parameters.Add(new Parameter(parameter.Item1, parameter.Item2));
            }
            tank.Parameters.Add(new Parameter("Weight", 350));
            FamilyInstance ladder = NewFamilyInstance(document, categories["GenericModel"], "Tank Ladder", "Ladder", at, Box(new XYZ(2, -0.5, 0), new XYZ(2.2, 0.5, 6), steel.Id));
            ladder.SuperComponent = tank;

            // A group holding one bollard.
            at = Transform.Identity;
            at.Origin = new XYZ(-3, -3, 0);
            FamilyInstance bollard = NewFamilyInstance(document, categories["GenericModel"], "Bollard", "Steel Bollard", at, Box(new XYZ(-0.3, -0.3, 0), new XYZ(0.3, 0.3, 3), steel.Id));
            document.Add(new Group { Name = "Entrance" }).MemberIds.Add(bollard.Id);

            // One linked model, loaded, with an element of its own.
            document.Add(new RevitLinkType { Name = "Sample Annex", Category = categories["RvtLinks"] });
            Dictionary<string, Category> linkCategories;
            Document annex = NewProject("Sample Annex", out linkCategories);
            annex.Add(new Wall { Name = "Annex Wall", Category = linkCategories["Walls"], Geometry = Box(new XYZ(40, 0, 0), new XYZ(40.5, 20, 10), NewMaterial(annex, "Brick", 170, 80, 60).Id) });
            application.Documents.Add(annex);

            var location = document.Add(new ProjectLocation { Name = "Internal" });
            location.Position = new ProjectPosition(120.0, 340.0, 10.0, Math.PI / 6);
            location.SiteLocation = new SiteLocation { Latitude = 0.9, Longitude = 0.2, TimeZone = 1 };
            document.ProjectLocations.Add(location);
            document.ActiveProjectLocation = location;
            return document;
        }
    }
}
