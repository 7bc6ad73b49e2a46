/*
 * Starts a separate SqlServer.dll process from the repository's build output on a free loopback
 * port and blocks until it reports it is listening. Test classes in the "Database" collection
 * share this one instance. InstallDatabase copies CMRC/db into a new folder and runs PRTL.exe
 * there to create a database. InitializeModel does that once, then points ActiveRecord at the
 * result, and Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using ASPNET.StarterKit.Portal.Model;
using Castle.ActiveRecord;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in on a free port with a fresh data folder and stops it at the
    /// end.
    /// </summary>
    public class SqlServerFixture : IDisposable
    {
        /// <summary>
        /// Given to the server as its sa password when it starts, and passed by InitializeModel as
        /// the admin password for the install.
        /// </summary>
        public const string SaPassword = "Sa#Pass1";
        /// <summary>
        /// Every install creates its owner login with this password, and the model's connection
        /// logs in with it.
        /// </summary>
        public const string OwnerPassword = "Portal#1";
        public readonly string Server;
        private readonly Process _server;

        public SqlServerFixture()
        {
            // Binding port 0 lets the OS pick an unused port; the listener is stopped so that the
            // server process can bind that port itself.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // "host,port" is the SQL Server Data Source form for naming a port.
            Server = "127.0.0.1," + port;

            string dll = Path.Combine(RepoRoot(), "stubs", "SqlServer", "bin", "Debug", "net10.0", "SqlServer.dll");
            ProcessStartInfo psi = new ProcessStartInfo("dotnet", string.Format("\"{0}\" --port {1} --data \"{2}\" --sa-password {3}", dll, port, PrtlTests.NewFolder(), SaPassword));
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            _server = Process.Start(psi);
            string line;
            // A null line means the output closed before "listening" appeared, so the process
            // ended without getting ready.
            while ((line = _server.StandardOutput.ReadLine()) != null && !line.Contains("listening"))
            {
            }
            if (line == null)
                throw new Exception("The SQL Server stand-in did not start: " + dll);
        }

        private bool _modelReady;

        /// <summary>
        /// Installs the model's database with PRTL.exe, once, and initializes ActiveRecord on it
        /// with the owner login, as the model's callers do.
        /// </summary>
        public void InitializeModel()
        {
            // ActiveRecordStarter.Initialize is meant to run once, so later calls on the shared
            // fixture return here.
            if (_modelReady)
                return;
            string output;
            if (InstallDatabase("PortalModel", "portalmodel", SaPassword, out output) != 0)
                throw new Exception(output);
            ActiveRecordStarter.Initialize(ConnectionString("portalmodel", OwnerPassword, "PortalModel"), typeof(Portal_Announcement), typeof(Portal_Contact),
                typeof(Portal_Discussion), typeof(Portal_Document), typeof(Portal_Event), typeof(Portal_HtmlText), typeof(Portal_Link), typeof(Portal_Role), typeof(Portal_User));
            _modelReady = true;
        }

        public static string RepoRoot()
        {
            DirectoryInfo dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Climbs parent folders until one holds Portal.sln; without one, Parent becomes null
            // and the loop throws.
            while (!File.Exists(Path.Combine(dir.FullName, "Portal.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }

        public string ConnectionString(string user, string password, string database)
        {
            return string.Format("Data Source={0};User Id={1};Password={2};Initial Catalog={3};", Server, user, password, database);
        }

        /// <summary>
        /// Runs PRTL.exe INSTALL_OPTION=DB on a copy of CMRC/db, which is left in
        /// DbFilesDir.
        /// </summary>
        public int InstallDatabase(string dbName, string owner, string saPassword, out string output)
        {
            DbFilesDir = PrtlTests.NewFolder();
            foreach (string file in Directory.GetFiles(Path.Combine(RepoRoot(), "CMRC", "db")))
                File.Copy(file, Path.Combine(DbFilesDir, Path.GetFileName(file)));
            // The owner password is fixed, but the admin password comes from the caller.
            return PrtlTests.RunPrtl(DbFilesDir, out output, "INSTALL_OPTION=DB", "DB_FILES_DIR=" + DbFilesDir, "DB_SERVER=" + Server,
                "DB_NAME=" + dbName, "DB_OWNER_LOGIN=" + owner, "DB_OWNER_PWD=" + OwnerPassword, "SQL_ADMIN_USER=sa", "SQL_ADMIN_PWD=" + saPassword);
        }

        public string DbFilesDir;

        public void Dispose()
        {
            _server.Kill();
            _server.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit makes one SqlServerFixture for all classes marked [Collection("Database")] and
    /// disposes it after them.
    /// </summary>
    [CollectionDefinition("Database")]
    public class DatabaseCollection : ICollectionFixture<SqlServerFixture>
    {
    }
}
