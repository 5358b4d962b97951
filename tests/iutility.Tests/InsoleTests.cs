using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Teigha.DatabaseServices;
using Teigha.Geometry;
using Teigha.Runtime;
using Xunit;

namespace iutility.Tests
{
    public class InsoleTests
    {
        [Fact]
        public void ImageGetsMarginClipboardAndPasteScript()
        {
            string source = Path.Combine(Path.GetTempPath(), "four-by-three.png");
            using (Bitmap bitmap = new Bitmap(4, 3))
            {
                bitmap.SetPixel(0, 0, Color.Red);
                bitmap.Save(source, ImageFormat.Png);
            }

            // A culture with a decimal comma must not change the script's numbers.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            ResultBuffer result;
            try
            {
                result = Plugin.App.insole(new ResultBuffer(
                    new TypedValue((int)LispDataType.Text, source), new TypedValue((int)LispDataType.Point3d, new Point3d(5, 7, 0))));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }

            TypedValue folder = Assert.Single(result.AsArray());
            Assert.Equal((int)LispDataType.Text, folder.TypeCode);
            string dir = (string)folder.Value;
            // Under Mono the folder is joined with backslashes, which stay in the names.
            using (Bitmap image = new Bitmap(dir + "\\img.png"))
            {
                Assert.Equal(new Size(9, 8), image.Size);
                Assert.Equal(Color.Red.ToArgb(), image.GetPixel(0, 0).ToArgb());
                Assert.Equal(0, image.GetPixel(8, 7).A);
            }
            Assert.Equal(new[] { "PASTECLIP", "5.00,7.00", "105.00,107.00", "(command \"._move\" (entlast) \"\" (cdr (assoc 10 (entget (entlast)))) \"5.00,7.00\")" },
                File.ReadAllLines(dir + "\\InsOLE.scr"));
            // Mono's X11 clipboard offers the image but gives no image data back to its own process.
            Assert.True(Clipboard.ContainsImage());
        }
    }
}
