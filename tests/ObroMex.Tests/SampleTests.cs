/*
 * Runs the printing samples and checks what they print. Most samples run in this process:
 * Labels.Output captures their console text and asserts a zero exit, and Labels.PrintedBy picks
 * out the label files they add. The dark dots counted in those files show where things landed.
 * KeybdPrint instead runs as its own dotnet process, so that typed lines can be fed to its
 * standard input and its label folder redirected.
 */
namespace ObroMex.Tests
{
    using System.Diagnostics;
    using System.IO;
    using System.Threading.Tasks;
    using Xunit;

    /// <summary>
    /// Runs the printing samples through their own Main, as dotnet run starts them.
    /// </summary>
    public class SampleTests
    {
        [Fact]
        public void ErrorPrintPrintsOnlyAfterATestFeed()
        {
            DrawingTests.DefaultMedia();
            string output = null;
            // The output is assigned inside the lambda because PrintedBy takes an Action and
            // returns only the file names.
            string[] labels = Labels.PrintedBy(() => output = Labels.Output(ErrorPrint.Main));

            // Step A runs before any test feed and is refused; steps B to E all succeed, yet only
            // one label file is expected.
            Assert.Contains("A Status: TestfeedNotDone", output);
            foreach (string step in new[] { "B", "C", "D", "E" }) {
                Assert.Contains(step + " Status: NoError", output);
            }
            Assert.True(Labels.DarkIn(Labels.Dots(Assert.Single(labels)), 10, 1000, 200, 1100) > 1000);
            // Sets the detection mode back to LabelWithGaps for the tests that follow.
            using (PrintControl control = new PrintControl()) {
                control.DetectionMode = DetectionMode.LabelWithGaps;
            }
        }

        [Fact]
        public void PrintBarcodeExportsAndPrintsItsBarcode()
        {
            // Deleting the export first makes the File.Exists check below prove that this run
            // wrote it.
            File.Delete("/tmp/imbuf.png");
            string[] labels = Labels.PrintedBy(() => Labels.Output(PrintBarcode.Main));
            DrawingTests.DefaultMedia();

            bool[,] dots = Labels.Dots(Assert.Single(labels));
            // The printed label is 798 columns wide, not the 800 of the exported picture.
            Assert.Equal(798, dots.GetLength(1));
            // x 10 lies 36 dots in from the left edge, past the margin
            Assert.Equal(0, Labels.DarkIn(dots, 0, 1000, 46, 1100));
            Assert.True(Labels.DarkIn(dots, 46, 1000, 236, 1100) > 1000);
            Assert.True(File.Exists("/tmp/imbuf.png"));
        }

        [Fact]
        public void PrintRectanglePrintsTheSmallerBoxInsideTheLarger()
        {
            DrawingTests.DefaultMedia();
            string[] labels = Labels.PrintedBy(() => Labels.Output(PrintRectangle.Main));

            bool[,] dots = Labels.Dots(Assert.Single(labels));
            Assert.Equal(5 * 400, Labels.DarkIn(dots, 20, 1175, 420, 1180));
            // The inner box's 2-dot bottom edge sits at rows 1158 to 1160, that is y 40 to 42, and
            // spans 300 columns from x 40.
            Assert.Equal(2 * 300, Labels.DarkIn(dots, 40, 1158, 340, 1160));
            // The columns between the two boxes' right sides are empty, so the smaller box lies
            // wholly inside the larger.
            Assert.Equal(0, Labels.DarkIn(dots, 345, 1090, 410, 1170));
        }

        [Fact]
        public void PrintTextPrintsTwoLinesOneAboveTheOther()
        {
            DrawingTests.DefaultMedia();
            string[] labels = Labels.PrintedBy(() => Labels.Output(PrintText.Main));

            bool[,] dots = Labels.Dots(Assert.Single(labels));
            Assert.True(Labels.DarkIn(dots, 100, 1100, 800, 1141) > 0, "second line, at y 60");
            // Rows 1141 to 1156 stay blank, which separates the two lines.
            Assert.Equal(0, Labels.DarkIn(dots, 0, 1141, 800, 1156));
            Assert.True(Labels.DarkIn(dots, 100, 1156, 800, 1200) > 0, "first line, at y 10");
        }

        [Fact]
        public async Task KeybdPrintPrintsOneLabelForEachLineThatHoldsText()
        {
            // A fresh folder makes the single-file check below count only the labels from this
            // run.
            string folder = Path.Combine(Path.GetTempPath(), "keybdprint-test");
            if (Directory.Exists(folder)) {
                Directory.Delete(folder, true);
            }
            // Where /dev/ttyS0 exists without a scanner behind it, the typed lines must still arrive.
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add(typeof(KeybdPrint).Assembly.Location);
            // IDLPRINTER_OUT points the child's label output at the test folder instead of
            // /tmp/idlprinter.
            start.Environment["IDLPRINTER_OUT"] = folder;
            start.RedirectStandardInput = true;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            Process child = Process.Start(start);
            // Sends 12345, a blank line ending in CR LF and q. Only one label may come out, so the
            // blank line must print nothing.
            child.StandardInput.Write("12345\n\r\nq\n");
            child.StandardInput.Close();
            // Both streams are read at once, before the wait, so that a full pipe buffer cannot
            // stall the child.
            Task<string> errorsRead = child.StandardError.ReadToEndAsync();
            Task<string> outputRead = child.StandardOutput.ReadToEndAsync();
            // After 60 s the child and its whole process tree are killed, so the test cannot hang.
            bool exited = child.WaitForExit(60000);
            if (!exited) {
                child.Kill(true);
            }
            string output = await outputRead;
            string errors = await errorsRead;

            // The child's output becomes the failure message, and its error text is shown if the
            // exit code is not 0.
            Assert.True(exited, output);
            Assert.True(child.ExitCode == 0, errors);
            Assert.Contains("Got: 12345", output);
            Assert.DoesNotContain("Message:", output);
            // The "form feed" text is expected on standard error, not standard output.
            Assert.Contains("form feed", errors);
            string label = Assert.Single(Directory.GetFiles(folder));
            Assert.True(Labels.DarkIn(Labels.Dots(label), 200, 1060, 400, 1160) > 1000);
        }
    }
}
