// Stand-in for the CAD host's .NET API: opening a drawing reads the ENTITIES section of a DXF file
// into model space, each entity under its own handle (group 5).
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    internal static class DxfReader
    {
        internal static Database Read(string path)
        {
            string[] lines = File.ReadAllLines(path);
            List<KeyValuePair<int, string>> groups = new List<KeyValuePair<int, string>>();
            for (int i = 0; i + 1 < lines.Length; i += 2)
            {
                groups.Add(new KeyValuePair<int, string>(int.Parse(lines[i].Trim()), lines[i + 1].Trim()));
            }

            Database db = new Database();
            bool inEntities = false;
            VertexPolyline owner = null;
            for (int start = 0; start < groups.Count; start++)
            {
                int end = start + 1;
                while (end < groups.Count && groups[end].Key != 0)
                {
                    end++;
                }
                string type = groups[start].Value;
                List<KeyValuePair<int, string>> data = groups.GetRange(start + 1, end - start - 1);
                string handle = data.Where(g => g.Key == 5).Select(g => g.Value).FirstOrDefault();
                start = end - 1;
                if (type == "ENDSEC")
                {
                    inEntities = false;
                }
                else if (type == "SECTION")
                {
                    // Only the ENTITIES section is read; the header, tables and blocks are
                    // skipped, where the host loads the whole drawing.
                    inEntities = data.Any(g => g.Key == 2 && g.Value == "ENTITIES");
                }
                else if (inEntities && type == "VERTEX" && owner != null)
                {
                    Vertex vertex = owner is Polyline3d ? (Vertex)new PolylineVertex3d() : new Vertex2d();
                    vertex.Position = Points(data, 10).First();
                    owner.Vertices.Add(db.Add(vertex, handle));
                }
                else if (inEntities && type != "SEQEND")
                {
                    Entity entity = Create(type, data);
                    owner = entity as VertexPolyline;
                    db.ModelSpace.Append(entity, handle);
                }
            }
            return db;
        }

        static Entity Create(string type, List<KeyValuePair<int, string>> data)
        {
            switch (type)
            {
                case "LWPOLYLINE":
                    Polyline pline = new Polyline();
                    pline.Elevation = Real(data, 38);
                    pline.Normal = Points(data, 210).Select(p => p - Point3d.Origin).DefaultIfEmpty(pline.Normal).First();
                    pline.Closed = ((int)Real(data, 70) & 1) != 0;
                    foreach (Point3d pt in Points(data, 10))
                    {
                        // Bulges and widths in the file are not read, so every vertex gets zero
                        // for them.
                        pline.AddVertexAt(pline.NumberOfVertices, new Point2d(pt.X, pt.Y), 0, 0, 0);
                    }
                    return pline;
                case "POLYLINE":
                    return ((int)Real(data, 70) & 8) != 0 ? (Entity)new Polyline3d() : new Polyline2d();
                case "LINE":
                    return new Line { StartPoint = Points(data, 10).First(), EndPoint = Points(data, 11).First() };
                case "3DFACE":
                    Face face = new Face();
                    for (int code = 10; code <= 13; code++)
                    {
                        face.Vertices.AddRange(Points(data, code));
                    }
                    return face;
                case "SPLINE":
                    Spline spline = new Spline();
                    spline.ControlPoints.AddRange(Points(data, 10));
                    return spline;
                default:
                    // Any other entity type becomes a bare Entity with no geometry, where the host
                    // creates its own class for it.
                    return new Entity();
            }
        }

        static double Real(List<KeyValuePair<int, string>> data, int code)
        {
            return data.Where(g => g.Key == code).Select(g => double.Parse(g.Value, CultureInfo.InvariantCulture)).FirstOrDefault();
        }

        /// <summary>Each group <paramref name="code"/> starts a point; code + 10 and code + 20 give its y and z.</summary>
        static List<Point3d> Points(List<KeyValuePair<int, string>> data, int code)
        {
            List<double[]> points = new List<double[]>();
            foreach (KeyValuePair<int, string> g in data)
            {
                int axis = (g.Key - code) / 10;
                if (g.Key == code)
                {
                    points.Add(new double[3]);
                }
                if (points.Count > 0 && g.Key >= code && (g.Key - code) % 10 == 0 && axis < 3)
                {
                    points[points.Count - 1][axis] = double.Parse(g.Value, CultureInfo.InvariantCulture);
                }
            }
            return points.Select(p => new Point3d(p[0], p[1], p[2])).ToList();
        }
    }
}
