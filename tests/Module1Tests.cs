/*
 * Tests run Module1's click handler through reflection against a temporary folder tree that stands
 * in for a drive. The replacement bundle is the cacert.pem written beside the tool's assembly.
 * Each test builds files with Put, runs Pass to capture what the handler prints, then checks file
 * contents and messages. xUnit makes a new instance per test and then calls Dispose, which deletes
 * that test's tree and the bundle.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Xunit;

namespace shapes_cert_updater.Tests
{
    // One class, so that the tests never share the cacert.pem beside the tool at the same time.
    public class Module1Tests : IDisposable
    {
        /// <summary>
        /// The type is reached by name through reflection, so the tests need no public members on
        /// it.
        /// </summary>
        static readonly Type Module1 = Assembly.Load("shapes_cert_updater").GetType("shapes_cert_updater.Module1");
        static readonly string Bundle = Path.Combine(Path.GetDirectoryName(Module1.Assembly.Location), "cacert.pem");
        /// <summary>
        /// A new GUID folder per test acts as the drive root; the trailing separator keeps it a
        /// directory path when passed in and printed.
        /// </summary>
        readonly string drive = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public void Dispose()
        {
            // Recursive delete removes the whole tree; File.Delete does not throw when the bundle
            // is already gone.
            Directory.Delete(drive, true);
            File.Delete(Bundle);
        }

        string Put(string relative, string text)
        {
            string path = Path.Combine(drive, relative);
            // CreateDirectory makes every missing parent, so nested relative paths work.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        // One pass of Main over the made drive, as Main calls it; returns what it printed.
        string Pass()
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // The handler is static, so the target is null; anything it throws arrives wrapped
                // in TargetInvocationException.
                Module1.GetMethod("ButtonUpdateShapesCertificate_Click", BindingFlags.NonPublic | BindingFlags.Static)
                    .Invoke(null, new object[] { drive });
            }
            finally
            {
                // Restoring in finally keeps later output on the real console even if the handler
                // throws.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void ReplacesOnlyTheShapesAndStudioVisualizerBundles()
        {
            File.WriteAllText(Bundle, "fresh");
            // Nesting under a subfolder shows the search goes below the Shapes folder.
            string shapes = Put("Zenvetec/Shapes/sub/cacert.pem", "old");
            string visualizer = Put("x/bg_prog_StudioVisualizer/cacert.pem", "old");
            string[] untouched =
            {
                Put("other/cacert.pem", "old"),
                Put("Zenvetec/Tools/cacert.pem", "old"),
                Put("cacert.pem", "old"),
            };

            string output = Pass();

            Assert.Equal("fresh", File.ReadAllText(shapes));
            Assert.Equal("fresh", File.ReadAllText(visualizer));
            foreach (string path in untouched)
                Assert.Equal("old", File.ReadAllText(path));
            // A cacert.pem outside both folders is reported as found but left unchanged.
            Assert.Contains("Found file " + untouched[0], output);
            Assert.Contains("Replacing file " + shapes, output);
            Assert.Contains("Replacing file " + visualizer, output);
        }

        [DllImport("libc")] static extern int chmod(string path, int mode);
        [DllImport("libc")] static extern int capget(int[] header, int[] data);
        [DllImport("libc")] static extern int capset(int[] header, int[] data);

        [Fact]
        public void ADeniedSubfolderHidesNoOtherMatch()
        {
            File.WriteAllText(Bundle, "fresh");
            string shapes = Put("Zenvetec/Shapes/cacert.pem", "old");
            string locked = Path.Combine(drive, "Zenvetec", "Locked");
            Directory.CreateDirectory(locked);
            // Mode 0 removes all permissions, so a non-root walk cannot list this folder.
            chmod(locked, 0);
            // Root reads any folder: clear this thread's CAP_DAC_OVERRIDE and CAP_DAC_READ_SEARCH, as a user has neither.
            int[] header = { 0x20080522, 0 }, caps = new int[6];
            capget(header, caps);
            // caps[0] holds the effective set of the lower capabilities; it is saved for
            // restoring.
            int effective = caps[0];
            // 6 sets bits 1 and 2, the two capabilities named above.
            caps[0] &= ~6;
            capset(header, caps);
            try
            {
                Pass();
            }
            finally
            {
                // Restoring rights lets Dispose delete the locked folder and keeps other tests
                // unaffected.
                caps[0] = effective;
                capset(header, caps);
            }

            // The match outside the locked folder is still replaced, so one denied folder does not
            // stop the search.
            Assert.Equal("fresh", File.ReadAllText(shapes));
        }

        [Fact]
        public void MissingBundleLeavesTheDriveAsItWas()
        {
            File.Delete(Bundle);
            string shapes = Put("Zenvetec/Shapes/cacert.pem", "old");

            string output = Pass();

            Assert.Contains("The new cacert.pem file could not be found in path", output);
            Assert.Equal("old", File.ReadAllText(shapes));
        }

        [Fact]
        public void ReportsADriveWithNoMatch()
        {
            File.WriteAllText(Bundle, "fresh");
            Put("other/cacert.pem", "old");

            // Only a non-matching cacert.pem exists, so the message includes the drive path.
            Assert.Contains("Could not find any instances of Shapes certificate on drive " + drive, Pass());
        }
    }
}
