/*
 * Exercises Configuration, the wrapper around the printer library's parameter store. Values set as
 * numbers or as text read back as text and survive a write to a file and a read back. Bad names,
 * values and paths raise GeneralException with the backend's message. Parameters live in the
 * native library for the whole process, so the tests that change Media Width or Print Method set
 * them back to 800 and No Ribbon (DT) before they end.
 */
namespace ObroMex.Tests
{
    using System.IO;
    using Xunit;

    public class ConfigurationTests
    {
        private const string Width = "Printing,Media,Print Area,Media Width";

        private const string Method = "Printing,Media,Print Method";

        [Fact]
        public void SetThenGetAndWriteThenReadKeepTheValues()
        {
            string file = Path.GetTempFileName();
            using (Configuration configuration = new Configuration()) {
                // An int is stored and read back as its decimal text, so "640" comes back
                // whichever overload was used.
                configuration.SetParameter(Width, 640);
                Assert.Equal("640", configuration.GetParameter(Width));

                configuration.WriteFile(file);
                Assert.Contains(Width + "=640", File.ReadAllLines(file));
                // Changing the width between the write and the read shows that ReadFile really
                // brings 640 back from the file.
                configuration.SetParameter(Width, "800");
                configuration.ReadFile(file);
                Assert.Equal("640", configuration.GetParameter(Width));

                // Passing a section limits the file to that branch, which the test expects to be
                // exactly 3 lines.
                configuration.WriteFile(file, "Printing,Media,Print Area");
                Assert.Equal(3, File.ReadAllLines(file).Length);
                // Puts the width back to the 800 that the other tests read.
                configuration.SetParameter(Width, "800");
            }
        }

        [Fact]
        public void UnknownParameterThrowsWithTheBackendsMessage()
        {
            using (Configuration configuration = new Configuration()) {
                GeneralException e = Assert.Throws<GeneralException>(() => configuration.GetParameter("Printing,Nothing"));
                Assert.Contains("Printing,Nothing", e.Message);
            }
        }

        [Fact]
        public void ValuesOutsideAParametersKindAreRefused()
        {
            using (Configuration configuration = new Configuration()) {
                // Each kind of parameter checks its values: a width must be numeric, and a method
                // must be one of its listed choices.
                Assert.Throws<GeneralException>(() => configuration.SetParameter(Width, "wide"));
                Assert.Throws<GeneralException>(() => configuration.SetParameter(Method, "Ink"));
                // A cut-off section name does not match any section, so nothing is written and the
                // call throws.
                Assert.Throws<GeneralException>(() => configuration.WriteFile("/tmp/x.idl", "Printing,Med"));
                GeneralException e = Assert.Throws<GeneralException>(() => configuration.ReadFile("/nonexistent/a.idl"));
                Assert.Contains("/nonexistent/a.idl", e.Message);
                // None of the refused calls above changed the stored width.
                Assert.Equal("800", configuration.GetParameter(Width));
            }
        }

        [Fact]
        public void ConfigSamplePrintsTheSettingsItChanges()
        {
            // Labels.Output swaps Console.Out for a StringWriter and asserts that Main returned 0.
            string output = Labels.Output(Config.Main);

            Assert.Contains("Method2:       Ribbon (TTR)", output);
            Assert.Contains("Media width2:  802", output);
            Assert.Equal(8, File.ReadAllLines("/tmp/config.xml").Length);
            using (Configuration configuration = new Configuration()) {
                // The sample leaves its changed width and method in the process-wide settings, so
                // both are set back here.
                configuration.SetParameter(Width, "800");
                configuration.SetParameter(Method, "No Ribbon (DT)");
            }
        }
    }
}
