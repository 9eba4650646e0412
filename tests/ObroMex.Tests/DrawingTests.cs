/*
 * Renders drawings through the printer's native library, exports them and checks where each object
 * landed by counting dark dots in boxes of the decoded PNG. Drawing coordinates count y up from
 * the bottom of the media, while the picture counts rows down from the top. So on the default 800
 * x 1200 media, a dot at y 20 sits in row 1180. Media size is a process-wide setting that other
 * tests and the samples change, so most tests call DefaultMedia first.
 */
namespace ObroMex.Tests
{
    using System.IO;
    using Xunit;

    public class DrawingTests
    {
        /// <summary>
        /// Sets the configured media to 800 x 1200 dots without margin, the size that
        /// new Drawing() takes.
        /// </summary>
        internal static void DefaultMedia()
        {
            // The Configuration is disposed at once; the values stay in the library and are what
            // every later new Drawing() picks up.
            using (Configuration configuration = new Configuration()) {
                configuration.SetParameter("Printing,Media,Print Area,Media Width", 800);
                configuration.SetParameter("Printing,Media,Print Area,Media Length", 1200);
                // With no margin, drawing x equals picture column, so the boxes below can use x
                // directly.
                configuration.SetParameter("Printing,Media,Print Area,Media Margin (X)", 0);
            }
        }

        [Fact]
        public void RenderedObjectsAreExportedWhereTheyWereLaidOut()
        {
            DefaultMedia();
            string file = Path.Combine(Path.GetTempPath(), "drawing-test.png");
            Drawing drawing = new Drawing();
            // Because y counts upward, the line at y 1100 is printed above the one at y 1050.
            drawing += new Drawing.Text(100, 1100, "Univers", "Top line");
            drawing += new Drawing.Text(100, 1050, "Univers", "Second line");
            // The rectangle's point is its lower left corner. Its bottom edge, 5 dots thick and
            // 400 wide, covers y 20 to 25, that is rows 1175 to 1180 and columns 20 to 420, which
            // is what the 5 * 400 count below expects.
            drawing += new Drawing.Rectangle(20, 20, 400, 100, 5);
            // The 4-dot line straddles y 20, covering rows 1178 to 1182, and yields the 4 * 200
            // count below.
            drawing += new Drawing.Line(500, 20, 700, 20, 4);
            drawing += new Drawing.Barcode(20, 300, "CODE39", "54321");
            drawing += new Drawing.Barcode(300, 300, "CODE128", "ABC-42");
            drawing += new Drawing.Barcode(20, 500, "MSI", "823628059102234");
            Drawing.Barcode code = new Drawing.Barcode(500, 600, "QRCODE", "12345");
            // Right-top alignment makes (500, 600) the code's top right corner, so it is drawn
            // left of x 500 and below y 600. The last two checks look for it there and find
            // nothing to the right of the point.
            code.Alignment = Drawing.Alignment.HorizontalRightVerticalTop;
            drawing += code;
            drawing.Render();
            // The extension picks the format: png and xbm are written, and bmp raises
            // GeneralException.
            drawing.Export(file);
            drawing.Export("/tmp/drawing-test.xbm");
            Assert.Throws<GeneralException>(() => drawing.Export("/tmp/drawing-test.bmp"));
            drawing.Dispose();

            // The XBM header shows that the export holds the whole 800 x 1200 media, not just the
            // drawn area.
            Assert.StartsWith("#define image_width 800\n#define image_height 1200\n", File.ReadAllText("/tmp/drawing-test.xbm"));

            bool[,] dots = Labels.Dots(file);
            Assert.Equal(1200, dots.GetLength(0));
            Assert.Equal(800, dots.GetLength(1));
            // rows count from the top, y from the bottom: row = 1200 - y
            Assert.True(Labels.DarkIn(dots, 100, 60, 300, 100) > 0, "top line");
            Assert.True(Labels.DarkIn(dots, 100, 110, 300, 150) > 0, "second line");
            // Left of x 100 the text rows hold nothing, because text starts at its point rather
            // than around it.
            Assert.Equal(0, Labels.DarkIn(dots, 0, 100, 100, 150));
            Assert.Equal(5 * 400, Labels.DarkIn(dots, 20, 1175, 420, 1180));
            Assert.Equal(0, Labels.DarkIn(dots, 30, 1090, 410, 1170));
            Assert.Equal(4 * 200, Labels.DarkIn(dots, 500, 1178, 700, 1182));
            // Each barcode rises above its point, so the one at y 300 shows up in rows 800 to 900,
            // that is y 300 to 400.
            Assert.True(Labels.DarkIn(dots, 20, 800, 120, 900) > 0, "CODE39");
            Assert.True(Labels.DarkIn(dots, 300, 800, 400, 900) > 0, "CODE128");
            Assert.True(Labels.DarkIn(dots, 20, 600, 120, 700) > 0, "MSI");
            Assert.True(Labels.DarkIn(dots, 450, 600, 500, 650) > 0, "QRCODE");
            Assert.Equal(0, Labels.DarkIn(dots, 500, 550, 600, 700));
        }

        [Fact]
        public void ImageBufferSampleExportsItsBarcode()
        {
            DefaultMedia();
            // Deleting the file first means the checks below can only pass on a picture that the
            // sample itself wrote.
            File.Delete("/tmp/imbuf.png");

            Assert.Equal(0, ImageBuffer.Main(new string[0]));

            bool[,] dots = Labels.Dots("/tmp/imbuf.png");
            Assert.Equal(800, dots.GetLength(1));
            Assert.True(Labels.DarkIn(dots, 10, 1000, 200, 1100) > 1000);
            // Rows 0 to 1000 are y 200 and up, so everything above the barcode is blank.
            Assert.Equal(0, Labels.DarkIn(dots, 0, 0, 800, 1000));
        }

        [Fact]
        public void ObjectPastTheEdgeFailsUnlessPartialRenderingIsOn()
        {
            // A 200 x 100 buffer without margin; the rectangle starts at x 150 and is 100 wide, so
            // it runs 50 dots past the right edge.
            Drawing drawing = new Drawing(200, 100, 0);
            drawing += new Drawing.Rectangle(150, 10, 100, 50, 2);

            // By default an object that crosses the edge makes Render throw; with PartialRendering
            // on, it is clipped to the buffer instead.
            Assert.Throws<GeneralException>(() => drawing.Render());
            drawing.PartialRendering = true;
            drawing.Render();
            drawing.Export("/tmp/partial-test.png");
            drawing.Dispose();
            DefaultMedia();

            // the box's lower edge, rows 88 and 89, runs from x 150 to the buffer's right edge
            Assert.Equal(2 * 50, Labels.DarkIn(Labels.Dots("/tmp/partial-test.png"), 150, 88, 200, 90));
        }

        [Fact]
        public void AlignmentDirectionAndMagnificationPlaceTheObjectAboutItsPoint()
        {
            DefaultMedia();
            string file = Path.Combine(Path.GetTempPath(), "placement-test.png");
            Drawing drawing = new Drawing();
            Drawing.Rectangle box = new Drawing.Rectangle(400, 600, 100, 50, 2);
            box.Alignment = Drawing.Alignment.HorizontalCenterVerticalCenter;
            box.Direction = 90;
            box.WidthMagnification = 2;
            drawing += box;
            drawing.Render();
            drawing.Export(file);
            // A direction of 45 is taken when set and refused only when Render runs.
            box.Direction = 45;
            Assert.Throws<GeneralException>(() => drawing.Render());
            drawing.Dispose();

            // 200 x 50 once magnified, turned upright and centred on x 400, y 600
            bool[,] dots = Labels.Dots(file);
            // The box's left edge is 2 columns wide (375 to 377) and 200 rows tall (y 500 to 700).
            Assert.Equal(2 * 200, Labels.DarkIn(dots, 375, 500, 377, 700));
            Assert.Equal(2 * 50, Labels.DarkIn(dots, 375, 500, 425, 502));
            Assert.Equal(0, Labels.DarkIn(dots, 300, 450, 374, 750));
        }

        [Fact]
        public void UnknownBarcodeTypeOrDataItCannotHoldThrows()
        {
            DefaultMedia();
            Drawing drawing = new Drawing();
            // An unknown barcode type is reported at Render, and the message names that type.
            drawing += new Drawing.Barcode(10, 10, "EAN99", "1");
            GeneralException e = Assert.Throws<GeneralException>(() => drawing.Render());
            Assert.Contains("EAN99", e.Message);

            // Clear drops the rejected barcode, so the next Render sees only the CODE39 one, whose
            // data it cannot encode.
            drawing.Clear();
            drawing += new Drawing.Barcode(10, 10, "CODE39", "abc~");
            e = Assert.Throws<GeneralException>(() => drawing.Render());
            Assert.Contains("Invalid character", e.Message);
            drawing.Dispose();
        }
    }
}
