/*
 * Drives the InstallerActions custom action directly, the way a setup package would, against
 * throwaway install folders and registry keys. NewAction builds the action with an InstallContext
 * whose parameters mirror what an installer passes. NewInstallFolder lays out copies of the
 * shipped Setup files next to small portal files that hold the tokens the action rewrites.
 * InstallAndCommit runs Install and Commit over one state Hashtable and calls Rollback if Install
 * throws. The tests read back files, saved state and the registry, and the SelectDB form is probed
 * through its private controls by reflection.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Portal.Tests
{
    public class InstallerActionsTests
    {
        /// <summary>
        /// The custom action with its Context set as an installer sets it: every key is passed,
        /// empty unless given, and PATH is the install folder with a trailing slash.
        /// </summary>
        static InstallerActions.InstallerActions NewAction(string path, params string[] nameValues)
        {
            InstallerActions.InstallerActions ia = new InstallerActions.InstallerActions();
            ia.Context = new InstallContext();
            // Each of these keys is preset to an empty string, so a test names only the options it
            // cares about.
            foreach (string key in "IS_SQL_LOCAL COPY_ONLY INSTALL_VDIR NET1_1 REPAIR_IS_SQL_LOCAL REPAIR_COPY_ONLY REPAIR_DB_INSTANCE REPAIR_INSTALL_VDIR REPAIR_PATH REGISTRY_KEY".Split(' '))
                ia.Context.Parameters[key] = "";
            // A trailing slash is appended, so for a folder X the action sees "X/".
            ia.Context.Parameters["PATH"] = path + "/";
            // nameValues is read in pairs, name then value, so the arguments must come in pairs or
            // nameValues[i + 1] runs past the end.
            for (int i = 0; i < nameValues.Length; i += 2)
                ia.Context.Parameters[nameValues[i]] = nameValues[i + 1];
            return ia;
        }

        /// <summary>Install, then Commit, with one saved state; Rollback when Install throws.</summary>
        static Hashtable InstallAndCommit(InstallerActions.InstallerActions ia)
        {
            // The same Hashtable goes to Install and then to Commit or Rollback, so anything
            // Install saves reaches the later step and is returned for assertions or for
            // Uninstall.
            Hashtable state = new Hashtable();
            // A bare throw rethrows the original exception after Rollback, so the test still sees
            // the failure.
            try { ia.Install(state); }
            catch { ia.Rollback(state); throw; }
            ia.Commit(state);
            return state;
        }

        /// <summary>An install folder: the project's Setup files, a Portal web folder and a .sln.</summary>
        static string NewInstallFolder()
        {
            string dir = PrtlTests.NewFolder();
            Directory.CreateDirectory(Path.Combine(dir, "Setup"));
            // Copies every file of the repository's InstallerActions/Setup folder, so the action
            // edits the copies and the repository is left untouched.
            foreach (string file in Directory.GetFiles(Path.Combine(SqlServerFixture.RepoRoot(), "InstallerActions", "Setup")))
                File.Copy(file, Path.Combine(dir, "Setup", Path.GetFileName(file)));
            Directory.CreateDirectory(Path.Combine(dir, "Portal", "DesktopModules"));
            // Each of these files holds just the line or token the action rewrites, which lets the
            // tests compare whole file contents afterwards.
            File.WriteAllText(Path.Combine(dir, "Portal", "web.config"), "<location path=\"%APP_PATH_TO_REPLACE%\" />");
            File.WriteAllText(Path.Combine(dir, "Portal", "PortalCSVS.csproj"), "SccProjectName = \"x\"\nRelPath = \"Default.aspx\"\n");
            File.WriteAllText(Path.Combine(dir, "Portal", "DesktopModules", "EditHtml.aspx"), "<%@ Page language=\"c#\" %>");
            File.WriteAllText(Path.Combine(dir, "PortalCSVS.sln"), "Project(\"{1}\") = \"PortalCSVS\", \"http://localhost/PortalCSVS/PortalCSVS.csproj\", \"{2}\"\n");
            return dir;
        }

        static string NewRegistryKey()
        {
            // A fresh GUID in "N" form (32 hex digits, no hyphens) keeps each test's key apart,
            // and the key is created empty so it exists before the action runs.
            string key = @"SOFTWARE\PortalTest\" + Guid.NewGuid().ToString("N");
            Registry.LocalMachine.CreateSubKey(key).Close();
            return key;
        }

        [Fact]
        public void CopyOnlyInstallAndCommitReplaceTheTokens()
        {
            string dir = NewInstallFolder();

            // COPY_ONLY is passed as "1", yet the saved state holds "True", so the action stores
            // its own parsed flag rather than the raw parameter.
            Hashtable state = InstallAndCommit(NewAction(dir, "IS_SQL_LOCAL", "False", "COPY_ONLY", "1", "INSTALL_VDIR", "0"));

            Assert.Equal("True", state["COPY_ONLY"]);
            Assert.DoesNotContain("%APPLICATION_NAME%", File.ReadAllText(Path.Combine(dir, "Setup", "readme.htm")));
            Assert.Equal("[InternetShortcut]\nURL=http://localhost/Portal\n", File.ReadAllText(Path.Combine(dir, "Setup", "Shortcut to Documentation.url")));
            // The location token becomes "/Portal", and the SccProjectName line is dropped from
            // the .csproj while RelPath stays.
            Assert.Equal("<location path=\"/Portal\" />", File.ReadAllText(Path.Combine(dir, "Portal", "web.config")));
            Assert.Equal("RelPath = \"Default.aspx\"\n", File.ReadAllText(Path.Combine(dir, "Portal", "PortalCSVS.csproj")));
            // In the .sln, both the project name and the project path are renamed from PortalCSVS
            // to Portal.
            Assert.Contains("\"Portal\", \"http://localhost/Portal/Portal.csproj\"", File.ReadAllText(Path.Combine(dir, "PortalCSVS.sln")));
            // A copy-only install runs no database script, so the grant script is left as shipped.
            Assert.Contains("ID_TOKEN", File.ReadAllText(Path.Combine(dir, "Setup", "PortalDB_GrantPermissions_ForLocal.sql")));
        }

        [Fact]
        public void InstallWithoutAVirtualDirectoryGrantsTheCurrentUserAndCommitOnNet11TurnsOffRequestValidation()
        {
            string dir = NewInstallFolder();
            InstallerActions.InstallerActions ia = NewAction(dir, "IS_SQL_LOCAL", "False", "INSTALL_VDIR", "0", "NET1_1", "1.1");
            // Install and Commit are called one by one instead of through InstallAndCommit, so
            // Commit's failure can be caught on its own.
            Hashtable state = new Hashtable();
            ia.Install(state);

            // Without a virtual directory, the grant script's placeholder becomes the current
            // account, written as USERDOMAIN\USERNAME inside an N'...' literal and ending with a
            // semicolon.
            Assert.Contains("N'" + Environment.GetEnvironmentVariable("USERDOMAIN") + "\\" + Environment.GetEnvironmentVariable("USERNAME") + "';",
                File.ReadAllText(Path.Combine(dir, "Setup", "PortalDB_GrantPermissions_ForLocal.sql")));
            // Commit ends by opening readme.htm through the shell, which Mono's shell execute
            // can't do here; the EditHtml.aspx edit comes before it.
            try { ia.Commit(state); }
            catch (Win32Exception) { }

            // With NET1_1 set, Commit inserts validateRequest="false" right after "Page" in the
            // EditHtml.aspx directive.
            Assert.StartsWith("<%@ Page validateRequest=\"false\"", File.ReadAllText(Path.Combine(dir, "Portal", "DesktopModules", "EditHtml.aspx")));
        }

        [Fact]
        public void RepairWritesItsValuesUnderTheRegistryKey()
        {
            string key = NewRegistryKey();

            // Only the REPAIR_ parameters are given, and the action stores them under REGISTRY_KEY
            // without the prefix, as the reads below show.
            InstallAndCommit(NewAction(NewInstallFolder(), "REPAIR_IS_SQL_LOCAL", "False", "REPAIR_COPY_ONLY", "1",
                "REPAIR_INSTALL_VDIR", "0", "REPAIR_DB_INSTANCE", @"HOST\INST", "REGISTRY_KEY", key));

            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(key))
            {
                Assert.Equal("False", rk.GetValue("IS_SQL_LOCAL"));
                Assert.Equal("1", rk.GetValue("COPY_ONLY"));
                Assert.Equal("0", rk.GetValue("INSTALL_VDIR"));
                Assert.Equal(@"HOST\INST", rk.GetValue("DB_INSTANCE"));
            }
            Registry.LocalMachine.DeleteSubKey(key);
        }

        [Fact]
        public void UninstallDeletesTheRegistryKey()
        {
            string dir = NewInstallFolder();
            string key = NewRegistryKey();
            Hashtable state = InstallAndCommit(NewAction(dir, "IS_SQL_LOCAL", "False", "COPY_ONLY", "1", "INSTALL_VDIR", "0", "REGISTRY_KEY", key));

            // This action is built only from the folder, with REGISTRY_KEY empty, so the key it
            // deletes has to come from the state saved by the first action.
            NewAction(dir).Uninstall(state);

            Assert.Null(Registry.LocalMachine.OpenSubKey(key));
        }

        /// <summary>
        /// Reads a private instance field of the form by name through reflection; an unknown name
        /// makes GetField return null, and GetValue then throws.
        /// </summary>
        static T Field<T>(InstallerActions.SelectDB form, string name)
        {
            return (T)typeof(InstallerActions.SelectDB).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        [Fact]
        public void SelectDBListsTheLocalInstancesAndTestsOnlyASelectedOne()
        {
            // No SQL Server key: the list is empty, and a test fails and gives the cursor back.
            using (InstallerActions.SelectDB f = new InstallerActions.SelectDB())
            {
                // Show raises the form's Load, so the instance list is filled by the time it is
                // read.
                f.Show();
                Assert.Empty(Field<ComboBox>(f, "lstInstances").Items);
                // Closes the test's message box once it shows.
                Timer close = new Timer();
                // On each tick, every open form other than f is closed; ToArray copies the list
                // first because closing a form changes Application.OpenForms.
                close.Tick += (s, e) => { foreach (Form open in Application.OpenForms.Cast<Form>().Where(form => form != f).ToArray()) open.Close(); };
                close.Start();
                // The timer's ticks run while the click is still being handled, which is how the
                // box gets closed before PerformClick returns.
                Field<Button>(f, "btnTestConnection").PerformClick();
                close.Stop();
                // After a failed connection test, the cursor is back to the default and Install
                // stays disabled.
                Assert.Equal(Cursors.Default, f.Cursor);
                Assert.False(Field<Button>(f, "btnInstall").Enabled);
            }

            // Two installed instances, of which only inst2 has a key of its own (Mono keeps key names
            // in lower case).
            string key = @"SOFTWARE\Microsoft\Microsoft SQL Server";
            using (RegistryKey rk = Registry.LocalMachine.CreateSubKey(key))
            {
                // InstalledInstances is written as a string array, which the registry stores as a
                // multi-string value.
                rk.SetValue("InstalledInstances", new[] { "inst1", "inst2" });
                rk.CreateSubKey("inst2").Close();
            }
            try
            {
                using (InstallerActions.SelectDB f = new InstallerActions.SelectDB())
                {
                    f.Show();
                    // The list starts with localhost, then MACHINE\inst2 with the machine name
                    // upper-cased; for a machine named box the entry is BOX\inst2, and inst1 is
                    // left out.
                    Assert.Equal(new object[] { "localhost", Environment.MachineName.ToUpper() + @"\inst2" }, Field<ComboBox>(f, "lstInstances").Items.Cast<object>());
                }
            }
            finally
            {
                // DeleteSubKeyTree runs in finally, so the SQL Server key and its inst2 subkey are
                // removed even when an assertion fails.
                Registry.LocalMachine.DeleteSubKeyTree(key);
            }
        }

        [Fact]
        public void InstallStopsWhenSetupIniIsMissing()
        {
            // A bare new folder has no setup.ini, so Install throws and InstallAndCommit rolls
            // back and rethrows; Assert.Throws needs exactly Exception, not a subclass.
            Exception e = Assert.Throws<Exception>(() => InstallAndCommit(NewAction(PrtlTests.NewFolder(), "COPY_ONLY", "1", "INSTALL_VDIR", "0")));

            // The message is compared word for word in its Spanish text.
            Assert.Equal("El archivo setup.ini falta o está dañado. Vuelva a cargarlo e instálelo de nuevo.", e.Message);
        }
    }
}
