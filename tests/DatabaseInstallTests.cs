/*
 * Runs the database install against the SQL Server that the shared "Database" fixture provides,
 * then checks the result from outside. One test installs with the admin password and connects as
 * the new owner login to confirm that each portal table exists and is empty. The other test passes
 * a wrong admin password and expects exit code -1, with the server's login failure in the output.
 */
using System.Data.SqlClient;
using System.IO;
using Xunit;

namespace Portal.Tests
{
    [Collection("Database")]
    public class DatabaseInstallTests
    {
        private readonly SqlServerFixture _sql;

        public DatabaseInstallTests(SqlServerFixture sql)
        {
            _sql = sql;
        }

        [Fact]
        public void DbOptionCreatesTheDatabaseItsTablesAndTheOwnerLogin()
        {
            string output;
            int exitCode = _sql.InstallDatabase("PortalDB", "portal", SqlServerFixture.SaPassword, out output);

            // The installer's output is the assertion message, so a nonzero exit code shows what
            // the installer printed.
            Assert.True(exitCode == 0, output);
            using (SqlConnection conn = new SqlConnection(_sql.ConnectionString("portal", SqlServerFixture.OwnerPassword, "PortalDB")))
            {
                conn.Open();
                foreach (string table in new[] { "Portal_Announcements", "Portal_Contacts", "Portal_Discussion", "Portal_Documents", "Portal_Events",
                    "Portal_HtmlText", "Portal_Links", "Portal_Roles", "Portal_Users", "Portal_UserRoles" })
                    Assert.Equal(0, new SqlCommand("select count(*) from " + table, conn).ExecuteScalar());
            }
            // Only the shipped script is left: the copies with the names filled in are deleted.
            Assert.Equal(new[] { Path.Combine(_sql.DbFilesDir, "CreateDB.sql") }, Directory.GetFiles(_sql.DbFilesDir));
        }

        [Fact]
        public void DbOptionWithAWrongAdminPasswordFailsAtTheLogin()
        {
            string output;
            int exitCode = _sql.InstallDatabase("PortalWrong", "portalwrong", "wrong", out output);

            Assert.Equal(-1, exitCode);
            Assert.Contains("Login failed for user 'sa'.", output);
        }
    }
}
