/*
 * Calls Create_Transparent_MaskPoly with Lisp-style arguments and inspects the transient manager's
 * Shown list. That list outlives single tests, so each test clears it first. The tests cover a
 * good call, a call without its point list, and masks removed by clearing or by REGEN or REDRAW.
 */
using System;
using System.IO;
using System.Linq;
using Bricscad.ApplicationServices;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.GraphicsInterface;
using Teigha.Runtime;
using Xunit;

namespace iutility.Tests
{
    public class MaskTests
    {
        /// <summary>
        /// Two corners have Z 5, so the square leaves the XY plane, and the hatch loop must still
        /// keep every point as given.
        /// </summary>
        static readonly Point3d[] OffXY = { new Point3d(0, 0, 0), new Point3d(10, 0, 5), new Point3d(10, 10, 5), new Point3d(0, 10, 0) };

        static System.Collections.Generic.List<DBObject> Shown => TransientManager.CurrentTransientManager.Shown;

        /// <summary>
        /// Arguments go in the order the command reads them: the points wrapped in ListBegin and
        /// ListEnd, then the color index, then the percent.
        /// </summary>
        static void Mask(int color, int percent, params Point3d[] points)
        {
            ResultBuffer args = new ResultBuffer(new TypedValue((int)LispDataType.ListBegin));
            args.AddRange(points.Select(p => new TypedValue((int)LispDataType.Point3d, p)));
            args.Add(new TypedValue((int)LispDataType.ListEnd));
            args.Add(new TypedValue((int)LispDataType.Int32, color));
            args.Add(new TypedValue((int)LispDataType.Int32, percent));
            Plugin.App.Create_Transparent_MaskPoly(args);
        }

        [Fact]
        public void MaskIsTransparentSolidHatchOverThePickedPoints()
        {
            ExtApp.ClearTransientGraphics(null);
            Mask(1, 30, OffXY);

            Hatch hatch = Assert.IsType<Hatch>(Assert.Single(Shown));
            Assert.Equal("SOLID", hatch.PatternName);
            Assert.Equal(1, hatch.ColorIndex);
            Assert.Equal(178, hatch.Transparency.Alpha);
            Point3dCollection loop = Assert.Single(hatch.Loops);
            Assert.Equal(OffXY.Length, loop.Count);
            for (int i = 0; i < OffXY.Length; i++)
            {
                Assert.True((loop[i] - OffXY[i]).Length < 1e-9, loop[i] + " is not " + OffXY[i]);
            }
        }

        [Fact]
        public void CallOfAnotherShapeWritesArgumentMissing()
        {
            ExtApp.ClearTransientGraphics(null);
            StringWriter console = new StringWriter();
            TextWriter stdout = Console.Out;
            Console.SetOut(console);
            try
            {
                // Only the color and percent are passed, with no point list before them.
                Plugin.App.Create_Transparent_MaskPoly(new ResultBuffer(new TypedValue((int)LispDataType.Int32, 1), new TypedValue((int)LispDataType.Int32, 30)));
            }
            finally
            {
                Console.SetOut(stdout);
            }
            Assert.Contains("Error: arguement missing", console.ToString());
            // A rejected call must draw nothing.
            Assert.Empty(Shown);
        }

        [Fact]
        public void MasksAreClearedByTheCallAndByRegenOrRedrawInEveryDrawing()
        {
            ExtApp.ClearTransientGraphics(null);
            Mask(1, 30, OffXY);
            Mask(2, 50, OffXY);
            DBObject[] masks = Shown.ToArray();
            ExtApp.ClearTransientGraphics(null);
            Assert.Empty(Shown);
            // Clearing also disposes the hatches, so references taken before it point to disposed
            // objects.
            Assert.All(masks, m => Assert.True(m.IsDisposed));
            ExtApp.ClearTransientGraphics(null);
            Assert.Empty(Shown);

            // A drawing added after Initialize shows that REGEN and REDRAW also clear masks in
            // documents opened later, not only in the one open at load.
            Document openedLater = Application.DocumentManager.Add();
            foreach (Document doc in new[] { Plugin.LoadDocument, openedLater })
            {
                foreach (string command in new[] { "REGEN", "redraw" })
                {
                    Mask(1, 30, OffXY);
                    // LINE runs first to show that an ordinary command leaves the mask in place.
                    doc.SendStringToExecute("LINE");
                    Assert.Single(Shown);
                    doc.SendStringToExecute(command);
                    Assert.Empty(Shown);
                }
            }
        }
    }
}
