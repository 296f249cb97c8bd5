#region Namespaces

using System.IO;
using Autodesk.Revit.DB;
using System.Linq;

#endregion // Namespaces

namespace FenraNex
{
    public static class GeometryUtils
    {
        /// <summary>
        /// Export tessellated geometry of Revit element.
        /// Writes the mesh to an OBJ file in the export folder.
        /// </summary>
        /// <param name="e">A Revit element</param>
        /// <param name="templateName">Name used to derive the geometry file name</param>
        /// <param name="toObjectSpace">Revit element transform to object space</param>
        /// <param name="opt">Revit elment geometry options</param>
        /// <param name="exportFolder">Folder to write the geometry file to</param>
        /// <param name="exportMaterialFile">Whether to write the material file as well</param>
        /// <param name="geometryFileName">Name of the written geometry file</param>
        /// <returns>If successful return true; otherwise return false;</returns>
        public static bool ExportElementGeometryToFile(Element e, string templateName, Transform toObjectSpace,
          Options opt, string exportFolder, bool exportMaterialFile, out string geometryFileName)
        {
            // The out parameter must be assigned on every path, so callers get null whenever the
            // method returns false.
            geometryFileName = null;
            using (var exporter = new GeometryExporter())
            {
                // Geometry is scanned into the exporter before any path is built, so nothing is
                // written when the element yields no exportable geometry.
                if (!ScanElementGeometry(exporter, e, toObjectSpace, opt))
                {
                    return false;
                }

                // The file name is the GUID text derived from templateName with ".obj" appended,
                // so it does not depend on the element being exported.
                geometryFileName = Utils.GuidFromString(templateName).ToString() + ".obj";
                string geometryFilePath = Path.Combine(exportFolder, geometryFileName); 
                exporter.ExportMeshToFile(geometryFilePath, exportMaterialFile);
            }
            return true;
        }

        /// <summary>
        /// Export tessellated geometry of Revit element.
        /// Use stream-based export to write the mesh. 
        /// </summary>
        /// <param name="s">A stream writer to write the mesh to</param>
        /// <param name="e">A Revit element</param>
        /// <param name="toObjectSpace">Revit element transform to object space</param>
        /// <param name="opt">Revit elment geometry options</param>
        /// <returns>If successful return true; otherwise return false;</returns>
        public static bool ExportElementGeometryToStream(StreamWriter s, Element e, Transform toObjectSpace,
          Options opt)
        {
            using (var exporter = new GeometryExporter())
            {
                if (!ScanElementGeometry(exporter, e, toObjectSpace, opt))
                {
                    return false;
                }
                exporter.ExportMeshToStream(s);
            }
            return true;
        }

        /// <summary>
        /// Scan supported Revit element and sub-element geometry.
        /// Support Solid geometry, Mesh geometry and Instance geometry.
        /// Gernerate triangle index and vertex.
        /// </summary>
        /// <param name="exporter">Geometry Exporter</param>
        /// <param name="e">A Revit element</param>
        /// <param name="toObjectSpace">Revit element transform to object space</param>
        /// <param name="opt">Revit elment geometry options</param>
        /// <returns>True if the object's geometry is successful exported, false otherwise.</returns> 
        private static bool ScanElementGeometry(GeometryExporter exporter, Element e, Transform toObjectSpace, Options opt)
        {
            int nSolids = 0;
            GeometryElement geomElem = e.get_Geometry(opt);

            Options opt2 = null;
            // When the requested options yield no geometry, retry once at Fine detail. If Fine was
            // already requested, there is no finer level to try.
            if (null == geomElem)
            {
                if (opt.DetailLevel == ViewDetailLevel.Fine)
                {
                    return false;
                }
                else
                {
                    opt2 = new Options();
                    opt2.DetailLevel = ViewDetailLevel.Fine;
                    geomElem = e.get_Geometry(opt2);
                    if (null == geomElem)
                    {
                        return false;
                    }
                }
            }
            Document doc = e.Document;
            Material singleMaterial = GetElementSingleMaterial(e);
            // singleMaterial is passed both as the inherited material and as the override for
            // nested geometry. It is null unless the element has exactly one material.
            nSolids = ScanGeometryObjects(exporter, doc, geomElem, singleMaterial, toObjectSpace, 0, nSolids, singleMaterial);
            if (nSolids > 0)
                return true;
            // A non-null opt2 means the Fine retry already ran above, so a second Fine pass would
            // only repeat it.
            if (null == opt2)
            {
                //check for possible geometry with fine detail.
                if (opt.DetailLevel != ViewDetailLevel.Fine)
                {
                    opt = new Options();
                    opt.DetailLevel = ViewDetailLevel.Fine;
                    geomElem = e.get_Geometry(opt);
                    if (null == geomElem)
                    {
                        return false;
                    }
                    nSolids = ScanGeometryObjects(exporter, doc, geomElem, singleMaterial, toObjectSpace, 0, nSolids, singleMaterial);
                }
            }
            return nSolids > 0;
        }

        /// <summary>
        /// Register the faces of a Revit solid in the exporter.
        /// </summary>
        private static bool ExportSolid(GeometryExporter exporter, Document doc, Solid solid, Material geometryMaterial, Transform transform)
        {
            bool bret = false;
            foreach (Face face in solid.Faces)
            {
                // The |= always calls ExportFace, so one failing face does not stop the rest. The
                // solid counts as exported if at least one face succeeds.
                bret |= ExportFace(exporter, doc, face, geometryMaterial, transform);
            }
            return bret;
        }

        /// <summary>
        /// Register Revit face in the exporter.
        /// </summary>
        private static bool ExportFace(GeometryExporter exporter, Document doc, Face face, Material geometryMaterial, Transform transform)
        {
            Color color; 
            int transparency;
            GetFaceColorOpacity(doc, geometryMaterial, face, out color, out transparency);

            try
            {

                exporter.EmitFace(face, color, transparency, transform);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Register Revit mesh in the exporter.
        /// </summary>
        private static bool ExportMesh(GeometryExporter exporter, Document doc, Mesh mesh, Material geometryMaterial, Transform transform)
        {
            Color color;
            int transparency;
            GetMeshColorOpacity(doc, geometryMaterial, mesh, out color, out transparency);

            try
            {
                exporter.EmitMesh(mesh, color, transparency, transform);
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scan nested geometry element.
        /// </summary>
        private static void ScanGeomElement(GeometryExporter exporter, Document doc, GeometryElement geometry, Material geometryMaterial, Transform transform, int nestedLevel, ref int nSolids)
        {
            // A material attached to the nested geometry element replaces the inherited one for
            // everything beneath it.
            Material _geometryMaterial = geometryMaterial;
            if (geometry.MaterialElement != null)
            {
                _geometryMaterial = geometry.MaterialElement;
            }
            nSolids = ScanGeometryObjects(exporter, doc, geometry, _geometryMaterial, transform, nestedLevel, nSolids, _geometryMaterial);
        }

        /// <summary>
        /// Scan Revit geometry object.
        /// </summary>
        private static int ScanGeometryObjects(GeometryExporter exporter, Document doc, GeometryElement geometry, Material geometryMaterial, Transform transform, int nestedLevel, int nSolids, Material overrideGeometryMaterial)
        {
            // loop all geometry objects
            foreach (GeometryObject geometryObject in geometry)
            {
                // Geometry whose graphics style has the category "Light Source" is skipped. An
                // object without such a style resolves to null and is exported normally.
                GraphicsStyle st = doc.GetElement(geometryObject.GraphicsStyleId) as GraphicsStyle;
                if (st != null && st.GraphicsStyleCategory.Name == "Light Source")
                {
                    continue;
                }
                // geometry Solid object
                Solid solid = geometryObject as Solid;
                if (null != solid)
                {
                    // Solids with no faces are ignored and do not add to nSolids.
                    if (0 < solid.Faces.Size && ExportSolid(exporter, doc, solid, geometryMaterial, transform))
                    {
                        nSolids++;
                    }
                    continue;
                }
                // geometry Mesh object
                Mesh mesh = geometryObject as Mesh;
                if (null != mesh)
                {
                    if (mesh.NumTriangles > 0 && ExportMesh(exporter, doc, mesh, geometryMaterial, transform))
                    {
                        nSolids++;
                    }
                    continue;
                }
                // geometry Face object
                Face face = geometryObject as Face;
                if (null != face)
                {
                    if (ExportFace(exporter, doc, face, geometryMaterial, transform))
                    {
                        nSolids++;
                    }
                    continue;
                }
                // geometry instance object
                GeometryInstance instance = geometryObject as GeometryInstance;
                // Instances and nested elements get overrideGeometryMaterial. At every call shown
                // here, that is the same value as geometryMaterial.
                if (null != instance)
                {
                    ScanGeometryInstance(exporter, doc, instance, overrideGeometryMaterial, transform, nestedLevel + 1, ref nSolids);
                    continue;
                }
                // geometry element object
                GeometryElement element = geometryObject as GeometryElement;
                if (element != null)
                {
                    ScanGeomElement(exporter, doc, element, overrideGeometryMaterial, transform, nestedLevel + 1, ref nSolids);
                    continue;
                }
            }
            return nSolids;
        }

        /// <summary>
        /// Scan Revit geometry instance.
        /// </summary>
        private static void ScanGeometryInstance(GeometryExporter exporter, Document doc, GeometryInstance instance, Material geometryMaterial, Transform transform, int nestedLevel, ref int nSolids)
        {
            GeometryElement geomElem = instance.SymbolGeometry;
            if (null == geomElem)
            {
                return;
            }
            Transform _transform = null;
            // The outer transform is applied after the instance's own transform. For example, an
            // instance translated by (10,0,0) inside a parent translated by (0,5,0) maps the
            // origin to (10,5,0). A null or identity outer transform is skipped so no multiply is
            // needed.
            if (transform == null || transform.IsIdentity)
            {
                _transform = instance.Transform;
            }
            else
            {
                _transform = transform.Multiply(instance.Transform);
            }

            ScanGeomElement(exporter, doc, geomElem, geometryMaterial, _transform, nestedLevel, ref nSolids);
        }

        private static Material GetElementSingleMaterial(Element e)
        {
            var result = DesignInfoUtils.GetElementMaterials(e);
            // With zero or several materials there is no single fallback, so null is returned.
            // Faces and meshes then use their own material or the default.
            if (result.Count != 1)
            {
                return null;
            }
            return result.ElementAt(0);
        }

        /// <summary>
        /// RGB (127,127,127) with transparency 0, i.e. fully opaque, is used when neither the face
        /// nor the inherited material gives a colour.
        /// </summary>
        public static readonly Color DefaultColor = new Color(127, 127, 127); //middle grey
        public const int DefaultTransparency = 0;

        private static void GetFaceColorOpacity(Document doc, Material geometryMaterial, Face face, out Color diffuseColor, out int opacity)
        {
            // Priority order: the face's own material, then the inherited geometry material, then
            // the default colour.
            Material mat = doc.GetElement(face.MaterialElementId) as Material;
            if (mat != null)
            {
                diffuseColor = mat.Color;
                opacity = mat.Transparency;
                return;
            }
            if (geometryMaterial != null)
            {
                diffuseColor = geometryMaterial.Color;
                opacity = geometryMaterial.Transparency;
                return;
            }
            diffuseColor = DefaultColor;
            opacity = DefaultTransparency;
        }

        private static void GetMeshColorOpacity(Document doc, Material geometryMaterial, Mesh mesh, out Color diffuseColor, out int opacity)
        {
            // The same priority order applies to meshes: the mesh's own material, then the
            // inherited material, then the default.
            Material mat = doc.GetElement(mesh.MaterialElementId) as Material;
            if (mat != null)
            {
                diffuseColor = mat.Color;
                opacity = mat.Transparency;
                return;
            }
            if (geometryMaterial != null)
            {
                diffuseColor = geometryMaterial.Color;
                opacity = geometryMaterial.Transparency;
                return;
            }
            diffuseColor = DefaultColor;
            opacity = DefaultTransparency;
        }
    }
}
