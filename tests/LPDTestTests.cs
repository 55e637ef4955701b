/*
 * Runs LPDTest's Test.Main in-process through reflection, with Console input and output swapped
 * for strings. It then checks the exit code and the status lines that were printed. The file tests
 * pass file and size pairs, whose extension becomes the type in each line. The last test gives no
 * arguments and feeds commands through standard input.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
    /// <summary>
    /// LPDTest's jobs through its own Test.Main, downloading with LaminatePatternControl over the
    /// driver stand-in: printer 1 has a PPaC and printer 2 has none.
    /// </summary>
    public class LPDTestTests
    {
        /// <summary>
        /// Runs LPDTest's Main with the given arguments and standard input; returns its exit code
        /// and what it wrote.
        /// </summary>
        private static (int, string) RunLPDTest(string input, params string[] args)
        {
            // Main is private and static, so it is found with NonPublic and Static binding flags.
            MethodInfo main = Assembly.Load("LPDTest").GetType("LPDTest.Test").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextReader oldIn = Console.In;
            TextWriter oldOut = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetIn(new StringReader(input));
            // Status lines are written by the download thread while Main also writes, so the
            // writer is synchronized.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                // The string array is wrapped in an object array so that it reaches Main as its
                // single parameter.
                int exitCode = (int)main.Invoke(null, new object[] { args });
                return (exitCode, output.ToString());
            }
            finally
            {
                // Restoring the console in finally keeps later tests writing to the real console
                // even if Main throws.
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
            }
        }

        private static string PatternFile(string name)
        {
            // Each file holds 1024 zero bytes, which matches the size "1024" passed beside it.
            string file = Path.Combine(Path.GetTempPath(), "LPDTest_" + name);
            File.WriteAllBytes(file, new byte[1024]);
            return file;
        }

        [Fact]
        public void DownloadsTwoFilesToThePrinterWithAPpac()
        {
            // Printer 2 has no PPaC and is skipped. The final AllDownloaded line has an empty
            // printer and type, and the given files are used whatever pattern name is set.
            var (exitCode, output) = RunLPDTest("", PatternFile("a.6x8"), "1024", PatternFile("b.5x7"), "1024");

            Assert.Equal(0, exitCode);
            Assert.Equal(
                "Printer[1] has status = Downloaded for pattern Whatever of type 6x8" + Environment.NewLine +
                "Printer[1] has status = Downloaded for pattern Whatever of type 5x7" + Environment.NewLine +
                "Printer[] has status = AllDownloaded for pattern Whatever of type " + Environment.NewLine,
                output);
        }

        [Fact]
        public void AMissingThirdFileFailsAndTheDownloadStillEnds()
        {
            // The third file does not exist. LoadPattern throws for it, and Download catches the
            // exception, reports Failed and goes on.
            var (exitCode, output) = RunLPDTest("", PatternFile("c.6x8"), "1024", PatternFile("d.5x7"), "1024", "/no/such/e.6x8", "1024");

            Assert.Equal(0, exitCode);
            Assert.Contains("Printer[1] has status = Failed for pattern Whatever of type 6x8", output);
            Assert.Contains("Printer[1] has status = Downloaded for pattern Whatever of type 5x7", output);
            // AllDownloaded is still the last line after a failure.
            Assert.EndsWith("AllDownloaded for pattern Whatever of type " + Environment.NewLine, output);
        }

        [Fact]
        public void AWrongArgumentCountExitsWithOne()
        {
            // One file and size pair is a wrong argument count.
            Assert.Equal(1, RunLPDTest("", "a.6x8", "1024").Item1);
        }

        [Fact]
        public void InteractiveCommandsListSetDownloadAndExit()
        {
            // In order, the lines list the names, give an unknown command, set NoSuchPattern, load
            // the default pattern and exit.
            var (exitCode, output) = RunLPDTest("g\nx\ns\nNoSuchPattern\nd\ne\n");

            Assert.Equal(0, exitCode);
            // Names are sorted ordinally, so "Default" comes first here and is followed by another
            // name.
            Assert.Contains("pattern names:   Default, ", output);
            Assert.Contains("unknown command", output);
            // NoSuchPattern has no files, so Download reports Failed with an empty printer before
            // AllDownloaded.
            Assert.Contains("Printer[] has status = Failed for pattern NoSuchPattern of type ", output);
            Assert.Contains("Printer[1] has status = Downloaded for pattern Default of type 6x8", output);
            Assert.Contains("Printer[1] has status = Downloaded for pattern Default of type 5x7", output);
            // Printer 2 never reports because it has no PPaC.
            Assert.DoesNotContain("Printer[2]", output);
            Assert.Contains("exit requested", output);
        }
    }
}
