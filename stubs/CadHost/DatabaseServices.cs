// Stand-in for the CAD host's .NET API (Teigha.DatabaseServices): only what the plug-in, the
// example host and the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Teigha.Colors;
using Teigha.Geometry;

namespace Teigha.DatabaseServices
{
    public struct TypedValue
    {
        public TypedValue(int typeCode, object value = null)
        {
            TypeCode = (short)typeCode;
            Value = value;
        }

        public short TypeCode { get; }
        public object Value { get; }
    }

    public class ResultBuffer : List<TypedValue>
    {
        public ResultBuffer(params TypedValue[] values)
            : base(values)
        {
        }

        public TypedValue[] AsArray() => ToArray();
    }

    public enum OpenMode
    {
        ForRead,
        ForWrite
    }

    public struct ObjectId
    {
        public static readonly ObjectId Null = default(ObjectId);

        internal ObjectId(DBObject obj)
        {
            Object = obj;
        }

        internal DBObject Object { get; }
        public bool IsNull => Object == null;
    }

    public class ObjectIdCollection : List<ObjectId>
    {
    }

    public class DBObjectCollection : List<DBObject>
    {
    }

    public class Database
    {
        readonly Dictionary<string, DBObject> objects = new Dictionary<string, DBObject>(StringComparer.OrdinalIgnoreCase);
        long nextHandle = 1;

        public Database()
        {
            BlockTable table = new BlockTable();
            BlockTableId = Add(table, null);
            ModelSpace = new BlockTableRecord();
            table.Records[BlockTableRecord.ModelSpace] = Add(ModelSpace, null);
        }

        public ObjectId BlockTableId { get; }
        public TransactionManager TransactionManager { get; } = new TransactionManager();
        internal BlockTableRecord ModelSpace { get; }

        /// <summary>The object with that handle, or the null id.</summary>
        public ObjectId GetObjectId(string handle)
        {
            return objects.TryGetValue(handle, out DBObject obj) ? obj.ObjectId : ObjectId.Null;
        }

        /// <summary>Keeps the object under the given handle, or under the next free one.</summary>
        internal ObjectId Add(DBObject obj, string handle)
        {
            handle = handle ?? nextHandle.ToString("X");
            nextHandle = Math.Max(nextHandle, Convert.ToInt64(handle, 16) + 1);
            obj.Handle = handle;
            obj.Database = this;
            objects[handle] = obj;
            return obj.ObjectId;
        }

        internal void Remove(DBObject obj)
        {
            objects.Remove(obj.Handle);
            ModelSpace.Entities.Remove(obj as Entity);
        }
    }

    public class TransactionManager
    {
        public Transaction StartTransaction() => new Transaction();
    }

    /// <summary>Objects are changed in place; there is nothing to undo.</summary>
    public class Transaction : IDisposable
    {
        public DBObject GetObject(ObjectId id, OpenMode mode) => id.Object;

        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
        }

        public void Commit()
        {
        }

        public void Dispose()
        {
        }
    }

    public class DBObject : IDisposable
    {
        internal Database Database { get; set; }
        internal string Handle { get; set; }
        /// <summary>
        /// Each call builds an id on this object, so even an object never added to a database has a
        /// non-null id here, unlike the host, where such an object's ObjectId is null.
        /// </summary>
        public ObjectId ObjectId => new ObjectId(this);
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Erase drops the object from the handle table and from model space, so GetObjectId no
        /// longer finds it; the host keeps an erased object in the database with its erased flag
        /// set.
        /// </summary>
        public void Erase() => Database.Remove(this);

        public void Dispose() => IsDisposed = true;
    }

    public class BlockTable : DBObject
    {
        internal Dictionary<string, ObjectId> Records { get; } = new Dictionary<string, ObjectId>(StringComparer.OrdinalIgnoreCase);

        public ObjectId this[string name] => Records[name];
    }

    public class BlockTableRecord : DBObject
    {
        public const string ModelSpace = "*Model_Space";

        internal List<Entity> Entities { get; } = new List<Entity>();

        public ObjectId AppendEntity(Entity entity) => Append(entity, null);

        internal ObjectId Append(Entity entity, string handle)
        {
            Entities.Add(entity);
            return Database.Add(entity, handle);
        }
    }

    public class Entity : DBObject
    {
        public int ColorIndex { get; set; } = 256;
        public Transparency Transparency { get; set; }
    }

    public class Polyline : Entity
    {
        readonly List<Point2d> vertices = new List<Point2d>();

        public Vector3d Normal { get; set; } = new Vector3d(0, 0, 1);
        public double Elevation { get; set; }
        public bool Closed { get; set; }
        public int NumberOfVertices => vertices.Count;

        public void AddVertexAt(int index, Point2d pt, double bulge, double startWidth, double endWidth)
        {
            // Bulge and widths are ignored here, where the host stores them with the vertex.
            vertices.Insert(index, pt);
        }

        /// <summary>The vertex in world coordinates: (x, y, elevation) in the normal's object coordinate system.</summary>
        public Point3d GetPoint3dAt(int index)
        {
            Plane ocs = new Plane(Point3d.Origin, Normal);
            Point2d pt = vertices[index];
            return Point3d.Origin + Scaled(ocs.XAxis, pt.X) + Scaled(ocs.YAxis, pt.Y) + Scaled(ocs.Normal, Elevation);
        }

        static Vector3d Scaled(Vector3d v, double f) => new Vector3d(v.X * f, v.Y * f, v.Z * f);
    }

    /// <summary>An old-style polyline: its vertices are objects of their own, enumerated by id.</summary>
    public abstract class VertexPolyline : Entity, IEnumerable
    {
        internal ObjectIdCollection Vertices { get; } = new ObjectIdCollection();

        public IEnumerator GetEnumerator() => Vertices.GetEnumerator();
    }

    public class Polyline2d : VertexPolyline
    {
    }

    public class Polyline3d : VertexPolyline
    {
    }

    public class Vertex : Entity
    {
        public Point3d Position { get; set; }
    }

    public class Vertex2d : Vertex
    {
    }

    public class PolylineVertex3d : Vertex
    {
    }

    public class Line : Entity
    {
        public Point3d StartPoint { get; set; }
        public Point3d EndPoint { get; set; }
    }

    public class Face : Entity
    {
        internal List<Point3d> Vertices { get; } = new List<Point3d>();

        public Point3d GetVertexAt(int index) => Vertices[index];
    }

    public class Spline : Entity
    {
        internal List<Point3d> ControlPoints { get; } = new List<Point3d>();
        public int NumControlPoints => ControlPoints.Count;

        public Point3d GetControlPointAt(int index) => ControlPoints[index];
    }

    public enum HatchPatternType
    {
        PreDefined
    }

    public enum HatchLoopTypes
    {
        Default
    }

    public class Hatch : Entity
    {
        public Vector3d Normal { get; set; }
        public string PatternName { get; private set; }
        /// <summary>Each boundary loop as world points.</summary>
        public List<Point3dCollection> Loops { get; } = new List<Point3dCollection>();

        public void SetHatchPattern(HatchPatternType type, string name)
        {
            PatternName = name;
        }

        /// <summary>Takes the world points of each boundary polyline as a loop.</summary>
        public void AppendLoop(HatchLoopTypes type, ObjectIdCollection boundaryIds)
        {
            foreach (ObjectId id in boundaryIds)
            {
                // Each boundary must be a Polyline here, or the cast throws; the host also accepts
                // other curves as boundaries.
                Polyline pline = (Polyline)id.Object;
                Point3dCollection loop = new Point3dCollection();
                for (int i = 0; i < pline.NumberOfVertices; i++)
                {
                    loop.Add(pline.GetPoint3dAt(i));
                }
                Loops.Add(loop);
            }
        }

        /// <summary>The fill is the display's work; the loops already hold the boundary.</summary>
        public void EvaluateHatch(bool underEstimateNumberOfLines)
        {
        }

        public void TransformBy(Matrix3d transform)
        {
            foreach (Point3dCollection loop in Loops)
            {
                for (int i = 0; i < loop.Count; i++)
                {
                    // Only the translation is applied, since this Matrix3d holds nothing else,
                    // whereas the host transforms the whole hatch.
                    loop[i] = loop[i] + transform.Translation;
                }
            }
        }

        public override string ToString()
        {
            return "Hatch " + PatternName + " color " + ColorIndex + " alpha " + Transparency.Alpha + ": "
                + string.Join(" | ", Loops.Select(loop => string.Join(" ", loop)));
        }
    }
}
