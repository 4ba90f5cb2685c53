/*
 * Runs ComplexUpdate.exe end to end under mono, with a new folder for each test. Update builds a
 * file-based Mono registry holding one Uninstall entry, copies setup.msi and writes a shell script
 * as the app, then runs the updater and returns its output. Each test checks whether an msiexec
 * uninstall line appears, and whether it comes before the install line.
 * AssertInstalledAndRestarted then checks the install command, the removed package and the
 * script's marker file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Complex.Tests
{
    public class UpdateTests
    {
        static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;

        // Runs ComplexUpdate.exe under mono as the README does, with one product in the Uninstall key;
        // the app started shares the output, so reading it to the end waits for the app too.
        static string Update(string dir, string pid, string displayName, string uninstallString)
        {
            string key = Path.Combine(dir, "registry/LocalMachine/software/microsoft/windows/currentversion/uninstall/{product}");
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values><value name=\"DisplayName\" type=\"string\">" + displayName
                + "</value><value name=\"UninstallString\" type=\"string\">" + uninstallString + "</value></values>");
            File.Copy(Path.Combine(Bin, "setup.msi"), Path.Combine(dir, "setup.msi"));
            // The script only creates app.started, so that file shows the updater restarted the
            // app.
            File.WriteAllText(Path.Combine(dir, "app"), "#!/bin/sh\ntouch \"" + Path.Combine(dir, "app.started") + "\"\n");
            Process.Start("chmod", "+x \"" + Path.Combine(dir, "app") + "\"").WaitForExit();
            var info = new ProcessStartInfo("mono", string.Format("\"{0}\" {1} \"Test Product\" \"{2}\" \"{3}\"",
                Path.Combine(Bin, "ComplexUpdate.exe"), pid, Path.Combine(dir, "setup.msi"), Path.Combine(dir, "app")));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            // Bin goes first on PATH so programs placed there are found before system ones.
            info.EnvironmentVariables["PATH"] = Bin + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "registry");
            using (Process p = Process.Start(info))
            {
                // Output is read to the end before WaitForExit, since waiting first could block
                // once the pipe buffer fills.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
                return output;
            }
        }

        /// <summary>
        /// A GUID name gives each test its own folder; QuikLuaTests uses this too.
        /// </summary>
        internal static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            return dir;
        }

        static void AssertInstalledAndRestarted(string dir, string output)
        {
            Assert.Contains("msiexec /i " + Path.Combine(dir, "setup.msi") + " /passive", output);
            Assert.False(File.Exists(Path.Combine(dir, "setup.msi")));
            Assert.True(File.Exists(Path.Combine(dir, "app.started")));
        }

        [Fact]
        public void InstalledProductIsUninstalledBeforeTheInstall()
        {
            string dir = TempDir();
            string output = Update(dir, "0", "Test Product 2.0 (x64)", "MsiExec.exe /X{11111111-2222-3333-4444-555555555555}");
            // The product code from the UninstallString is expected in lowercase msiexec /x form,
            // and must come before the install line.
            int uninstall = output.IndexOf("msiexec /x {11111111-2222-3333-4444-555555555555} /passive");
            Assert.True(uninstall >= 0 && uninstall < output.IndexOf("msiexec /i "), output);
            AssertInstalledAndRestarted(dir, output);
        }

        [Fact]
        public void ProductNotInstalledWithAppClosedIsStillInstalled()
        {
            string dir = TempDir();
            // The display name lacks the product name, so no uninstall may run; int.MaxValue is
            // passed as the process id.
            string output = Update(dir, int.MaxValue.ToString(), "Other Product", "MsiExec.exe /X{99999999-2222-3333-4444-555555555555}");
            Assert.DoesNotContain("/x", output);
            AssertInstalledAndRestarted(dir, output);
        }

        [Fact]
        public void MatchingEntryWithoutProductCodeIsPassedOver()
        {
            string dir = TempDir();
            // The name matches, but the UninstallString holds no MsiExec product code, so no
            // uninstall line is expected.
            string output = Update(dir, "0", "Test Product Tool", "/opt/tool/uninstall");
            Assert.DoesNotContain("/x", output);
            AssertInstalledAndRestarted(dir, output);
        }
    }
}
