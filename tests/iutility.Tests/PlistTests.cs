/*
 * Writes a small DXF drawing to a temp file and opens it. It calls getpointlist either with no
 * argument, answering its prompt with a handle typed on the console, or with an entity's ObjectId.
 * Results are compared by the text of their Point3d values.
 */
using System;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Runtime;
using Xunit;

namespace iutility.Tests
{
    public class PlistTests
    {
        // A DXF drawing written as its group codes and values, one pair after another.
        const string Dxf = "0 SECTION 2 ENTITIES "
            + "0 LWPOLYLINE 5 A1 38 2 70 1 10 0 20 0 10 10 20 0 10 10 20 10 10 0 20 10 "
            + "0 POLYLINE 5 A2 70 0 0 VERTEX 5 A3 10 1 20 2 30 0 0 VERTEX 5 A4 10 3 20 4 30 0 0 SEQEND 5 A5 "
            + "0 POLYLINE 5 A6 70 8 0 VERTEX 5 A7 10 1 20 1 30 1 0 VERTEX 5 A8 10 2 20 2 30 5 0 SEQEND 5 A9 "
            + "0 LINE 5 B1 10 0 20 0 30 0 11 5 21 6 31 7 "
            + "0 3DFACE 5 B2 10 0 20 0 30 0 11 1 21 0 31 0 12 1 22 1 32 0 13 0 23 1 33 0 "
            + "0 3DFACE 5 B3 10 0 20 0 30 0 11 1 21 0 31 0 12 1 22 1 32 0 "
            + "0 SPLINE 5 B4 10 0 20 0 30 0 10 1 20 2 30 0 10 3 20 2 30 0 10 4 20 0 30 0 11 9 21 9 31 9 "
            + "0 CIRCLE 5 B5 10 0 20 0 30 0 40 3 0 ENDSEC 0 EOF";

        static Database Open()
        {
            string path = Path.Combine(Path.GetTempPath(), "plist.dxf");
            // Spaces become line breaks so every group code and value sits on its own line, as DXF
            // requires, and handles A1 to B5 then name the entities the tests look up.
            File.WriteAllText(path, Dxf.Replace(' ', '\n'));
            return Application.DocumentManager.Open(path).Database;
        }

        static ResultBuffer Pick(string typed)
        {
            TextReader stdin = Console.In;
            // The trailing newline ends the typed answer, and an empty string gives a bare
            // newline, which the prompt takes as cancelled.
            Console.SetIn(new StringReader(typed + "\n"));
            try
            {
                return ExtApp.getpointlist(null);
            }
            finally
            {
                Console.SetIn(stdin);
            }
        }

        static ResultBuffer ByName(Database db, string handle)
        {
            return ExtApp.getpointlist(new ResultBuffer(new TypedValue((int)LispDataType.ObjectId, db.GetObjectId(handle))));
        }

        static string Points(ResultBuffer result)
        {
            TypedValue[] vals = result.AsArray();
            Assert.Equal((int)LispDataType.ListBegin, vals.First().TypeCode);
            Assert.Equal((int)LispDataType.ListEnd, vals.Last().TypeCode);
            Assert.All(vals.Skip(1).Take(vals.Length - 2), v => Assert.Equal((int)LispDataType.Point3d, v.TypeCode));
            // Values are joined by their ToString text, for example (0,0,2), separated by single
            // spaces.
            return string.Join(" ", vals.Skip(1).Take(vals.Length - 2).Select(v => v.Value));
        }

        [Fact]
        public void PickedPolylineGivesItsVerticesWithTheElevation()
        {
            Open();
            // The LWPOLYLINE has elevation 2 in group 38, so each 2D vertex comes back with Z 2.
            Assert.Equal("(0,0,2) (10,0,2) (10,10,2) (0,10,2)", Points(Pick("A1")));
        }

        /// <summary>
        /// A6 has flag 8, a 3D polyline, so its vertex Z values are kept, B3 gives only three
        /// corners, and B4 yields its four control points but not its fit point.
        /// </summary>
        [Theory]
        [InlineData("A2", "(1,2,0) (3,4,0)")]
        [InlineData("A6", "(1,1,1) (2,2,5)")]
        [InlineData("B1", "(0,0,0) (5,6,7)")]
        [InlineData("B2", "(0,0,0) (1,0,0) (1,1,0) (0,1,0)")]
        [InlineData("B3", "(0,0,0) (1,0,0) (1,1,0)")]
        [InlineData("B4", "(0,0,0) (1,2,0) (3,2,0) (4,0,0)")]
        public void EachKindPassedByNameGivesItsPoints(string handle, string points)
        {
            Assert.Equal(points, Points(ByName(Open(), handle)));
        }

        [Fact]
        public void CancelledPromptAndOtherEntityGiveNil()
        {
            Database db = Open();
            Assert.Empty(Pick(""));
            // B5 is a circle, which yields nothing whether typed or passed by ObjectId.
            Assert.Empty(Pick("B5"));
            Assert.Empty(ByName(db, "B5"));
        }
    }
}
