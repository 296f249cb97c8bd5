/*
 * Gathers triangles from faces and meshes into vertex lists grouped by a key built from RGB and
 * transparency, then writes them as OBJ text. Geometry is emitted first, then ExportMeshToFile or
 * ExportMeshToStream writes it through the shared WriteObj. Only the file path adds an MTL file,
 * whose material names match the usemtl keys. Both dictionaries share their keys and are emptied
 * by Dispose.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Autodesk.Revit.DB;

#endregion // Namespaces

namespace FenraNex
{
    /// <summary>
    /// Collects the triangles of faces and meshes, grouped by colour and transparency, and writes
    /// them as OBJ in millimetres, with an optional MTL material file.
    /// </summary>
    public class GeometryExporter : IDisposable
    {
        /// <summary>
        /// Flat vertex lists, three entries per triangle in the order emitted; vertices are never
        /// shared or merged between triangles.
        /// </summary>
        private readonly Dictionary<string, List<XYZ>> _trianglesByLook = new Dictionary<string, List<XYZ>>();
        /// <summary>
        /// Colour and transparency for each key; it is filled in the same branch as
        /// _trianglesByLook, so the two sets of keys match.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<Color, int>> _looks = new Dictionary<string, KeyValuePair<Color, int>>();

        public void EmitFace(Face face, Color color, int transparency, Transform transform)
        {
            EmitMesh(face.Triangulate(), color, transparency, transform);
        }

        public void EmitMesh(Mesh mesh, Color color, int transparency, Transform transform)
        {
            // Example: red 255,0,0 at transparency 40 gives material_255_0_0_40, and the same
            // colour at another transparency gets a separate group.
            string look = string.Format("material_{0}_{1}_{2}_{3}", color.Red, color.Green, color.Blue, transparency);
            List<XYZ> triangles;
            if (!_trianglesByLook.TryGetValue(look, out triangles))
            {
                triangles = new List<XYZ>();
                _trianglesByLook.Add(look, triangles);
                _looks.Add(look, new KeyValuePair<Color, int>(color, transparency));
            }

            for (int i = 0; i < mesh.NumTriangles; i++)
            {
                MeshTriangle triangle = mesh.get_Triangle(i);
                for (int k = 0; k < 3; k++)
                {
                    XYZ vertex = triangle.get_Vertex(k);
                    // A null transform keeps the vertex as given; otherwise the transform moves
                    // it.
                    triangles.Add(null == transform ? vertex : transform.OfPoint(vertex));
                }
            }
        }

        /// <summary>
        /// Writes the OBJ file, and the MTL file beside it (same name, .mtl) when asked.
        /// </summary>
        public void ExportMeshToFile(string filePath, bool exportMaterialFile)
        {
            // Example: out.obj gives out.mtl beside it; only the file name goes into mtllib, so
            // the OBJ refers to the MTL in its own folder.
            string materialFilePath = Path.ChangeExtension(filePath, ".mtl");
            using (StreamWriter writer = new StreamWriter(filePath))
            {
                if (exportMaterialFile)
                {
                    writer.WriteLine("mtllib " + Path.GetFileName(materialFilePath));
                }
                WriteObj(writer, exportMaterialFile);
            }

            if (exportMaterialFile)
            {
                using (StreamWriter writer = new StreamWriter(materialFilePath))
                {
                    foreach (var look in _looks)
                    {
                        Color color = look.Value.Key;
                        writer.WriteLine("newmtl " + look.Key);
                        // Kd takes channels from 0 to 1: 255 is written as 1, and 128 as 0.502.
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "Kd {0:0.###} {1:0.###} {2:0.###}",
                            color.Red / 255.0, color.Green / 255.0, color.Blue / 255.0));
                        // d is opacity: transparency 40 gives 0.6, and transparency 0 gives 1.
                        writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "d {0:0.##}", (100 - look.Value.Value) / 100.0));
                    }
                }
            }
        }

        /// <summary>
        /// Writes the same OBJ text, without materials.
        /// </summary>
        public void ExportMeshToStream(StreamWriter writer)
        {
            WriteObj(writer, false);
        }

        public void Dispose()
        {
            // Only empties the collected geometry; the exporter can be filled again afterwards.
            _trianglesByLook.Clear();
            _looks.Clear();
        }

        private void WriteObj(TextWriter writer, bool useMaterials)
        {
            // Counts the vertices written by earlier groups, because OBJ face indices are 1-based
            // and run across the whole file, not per group.
            int vertexCount = 0;
            foreach (var look in _trianglesByLook)
            {
                if (useMaterials)
                {
                    writer.WriteLine("usemtl " + look.Key);
                }
                foreach (XYZ vertex in look.Value)
                {
                    // Each coordinate goes through MathUtils.FeetToMeters and is multiplied by
                    // 1000; InvariantCulture keeps a dot as the decimal separator.
                    writer.WriteLine(string.Format(CultureInfo.InvariantCulture, "v {0:0.###} {1:0.###} {2:0.###}",
                        MathUtils.FeetToMeters(vertex.X) * 1000, MathUtils.FeetToMeters(vertex.Y) * 1000, MathUtils.FeetToMeters(vertex.Z) * 1000));
                }
                for (int i = 0; i < look.Value.Count; i += 3)
                {
                    // Faces use the vertices just written, in order: with 6 vertices in earlier
                    // groups, this group's first face is f 7 8 9.
                    writer.WriteLine(string.Format("f {0} {1} {2}", vertexCount + i + 1, vertexCount + i + 2, vertexCount + i + 3));
                }
                vertexCount += look.Value.Count;
            }
        }
    }
}
