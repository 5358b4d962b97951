// Stand-in for the CAD host's .NET API (Teigha.Colors, Teigha.GraphicsInterface): only what the
// plug-in, the example host and the tests call. The transient manager is the display: it keeps
// what is shown and writes a line on the console for each change.
using System;
using System.Collections.Generic;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace Teigha.Colors
{
    public struct Transparency
    {
        public Transparency(byte alpha)
        {
            Alpha = alpha;
        }

        public byte Alpha { get; }
    }
}

namespace Teigha.GraphicsInterface
{
    public enum TransientDrawingMode
    {
        DirectShortTerm
    }

    public class TransientManager
    {
        public static TransientManager CurrentTransientManager { get; } = new TransientManager();

        /// <summary>What the display shows, in the order it was added.</summary>
        public List<DBObject> Shown { get; } = new List<DBObject>();

        public bool AddTransient(DBObject drawable, TransientDrawingMode mode, int subDrawingMode, IntegerCollection viewportNumbers)
        {
            Shown.Add(drawable);
            Console.WriteLine(drawable);
            return true;
        }

        public bool EraseTransient(DBObject drawable, IntegerCollection viewportNumbers)
        {
            Console.WriteLine("Erased: " + drawable);
            return Shown.Remove(drawable);
        }
    }
}
