using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Portal.Tests
{
    public class PrtlTests
    {
        /// <summary>
        /// Runs PRTL.exe under mono as its users run it, in the given working folder. Backslash
        /// paths stay as the code writes them, so MONO_IOMAP is taken out of its environment.
        /// </summary>
        public static int RunPrtl(string workDir, out string output, params string[] args)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PRTL.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + string.Join("\" \"", args) + "\"");
            psi.WorkingDirectory = workDir;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables.Remove("MONO_IOMAP");
            psi.EnvironmentVariables["COMPUTERNAME"] = "PORTALTEST";
            using (Process p = Process.Start(psi))
            {
                output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return (sbyte)p.ExitCode;
            }
        }

        public static string NewFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "portaltest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void CopyOnlyCopiesTheWebFilesUnderTheTarget()
        {
            string work = NewFolder();
            Directory.CreateDirectory(Path.Combine(work, "web", "DesktopModules"));
            File.WriteAllText(Path.Combine(work, "web", "DesktopPortalBanner.ascx"), "banner");
            File.WriteAllText(Path.Combine(work, "web", "DesktopModules", "EditHtml.aspx"), "edit");
            File.WriteAllText(Path.Combine(work, "web", "DesktopModules", "Links.ascx"), "links");

            string output;
            int exitCode = RunPrtl(work, out output, "INSTALL_OPTION=COPY_ONLY", "WEB_FILES_DIR=web", @"TARGET_DIR=C:\target");

            Assert.True(exitCode == 0, output);
            // On this system the drive path is a folder of the working directory whose name holds
            // the backslash; the test process maps backslashes when it opens a file, so it checks
            // the copied names.
            string[] copied = Directory.GetFiles(work, "*", SearchOption.AllDirectories);
            string target = Path.Combine(work, @"C:\target", "PortalCSVS");
            Assert.Contains(Path.Combine(target, "DesktopPortalBanner.ascx"), copied);
            Assert.Contains(Path.Combine(target, "DesktopModules", "EditHtml.aspx"), copied);
            Assert.Contains(Path.Combine(target, "DesktopModules", "Links.ascx"), copied);
        }

        [Fact]
        public void CopyOnlyRefusesAWebFolderWithoutThePortalBanner()
        {
            string work = NewFolder();
            Directory.CreateDirectory(Path.Combine(work, "web"));

            string output;
            int exitCode = RunPrtl(work, out output, "INSTALL_OPTION=COPY_ONLY", "WEB_FILES_DIR=web", @"TARGET_DIR=C:\target");

            Assert.Equal(-1, exitCode);
            Assert.Contains("Please make sure web is the right source for Portal web files", output);
            Assert.Equal(new[] { Path.Combine(work, "web") }, Directory.GetFileSystemEntries(work));
        }
    }
}
