/*
 * Drives PrintControl against the printer's native library, which writes each printed label as a
 * PNG file. Labels.PrintedBy finds those files by comparing the output folder before and after a
 * call. A print needs a TestFeed on the control first. Settings written through one PrintControl
 * are read back by the next, so the last test restores them.
 */
namespace ObroMex.Tests
{
    using Xunit;

    public class PrintControlTests
    {
        [Fact]
        public void TestFeedThenPrintFeedPrintsTheDrawing()
        {
            DrawingTests.DefaultMedia();
            Drawing drawing = new Drawing();
            drawing += new Drawing.Rectangle(100, 100, 200, 100, 4);
            PrintControl control = new PrintControl();

            // The TestFeed must come before PrintFeed; without it, PrintFeed returns
            // TestfeedNotDone, as the next test shows.
            Assert.Equal(Status.NoError, control.TestFeed());
            string[] labels = Labels.PrintedBy(() => Assert.Equal(Status.NoError, control.PrintFeed(drawing, 1)));
            string[] testLabels = Labels.PrintedBy(() => Assert.Equal(Status.NoError, control.PrintTestLabel(TestLabel.PrintConfiguration)));
            control.Dispose();
            drawing.Dispose();

            // The rectangle's 4-dot bottom edge covers y 100 to 104, that is rows 1096 to 1100,
            // across its 200 columns.
            Assert.Equal(4 * 200, Labels.DarkIn(Labels.Dots(Assert.Single(labels)), 100, 1096, 300, 1100));
            Assert.True(Labels.DarkIn(Labels.Dots(Assert.Single(testLabels)), 0, 0, 800, 400) > 0);
        }

        [Fact]
        public void PrintBeforeAnyTestFeedGivesTestfeedNotDone()
        {
            DrawingTests.DefaultMedia();
            Drawing drawing = new Drawing();
            PrintControl control = new PrintControl();

            // A refused print returns a status instead of throwing, and no label file appears.
            string[] labels = Labels.PrintedBy(() => Assert.Equal(Status.TestfeedNotDone, control.PrintFeed(drawing, 1)));
            Assert.Empty(labels);
            // A TestLabel value outside the enum comes back as GeneralError rather than as an
            // exception.
            Assert.Equal(Status.GeneralError, control.PrintTestLabel((TestLabel)18));
            control.Dispose();
            drawing.Dispose();
        }

        [Fact]
        public void SettingsOfOnePrintControlAreReadByTheNext()
        {
            PrintControl first = new PrintControl();
            first.DetectionMode = DetectionMode.TicketWithMarks;
            first.PrintMethod = PrintMethod.ThermalTransfer;
            first.PrintSpeed = 150;
            // An undefined detection mode throws at once, before first is disposed, and the stored
            // value stays TicketWithMarks.
            Assert.Throws<GeneralException>(() => first.DetectionMode = (DetectionMode)9);
            first.Dispose();

            PrintControl last = new PrintControl();
            Assert.Equal(DetectionMode.TicketWithMarks, last.DetectionMode);
            Assert.Equal(PrintMethod.ThermalTransfer, last.PrintMethod);
            Assert.Equal(150, last.PrintSpeed);
            // Restores the modes and speed that the other tests and samples print with.
            last.DetectionMode = DetectionMode.LabelWithGaps;
            last.PrintMethod = PrintMethod.DirectThermal;
            last.PrintSpeed = 100;
            last.Dispose();
        }
    }
}
