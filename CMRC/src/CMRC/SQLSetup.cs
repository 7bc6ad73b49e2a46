using System; 
using System.IO; 
using System.Management; 
using System.Collections; 
using System.Data;
using System.Data.SqlClient;
using System.ComponentModel.Design;
using System.ServiceProcess;
using System.Net;
using Microsoft.Win32;



namespace CMRC
{
	/// <summary>
	/// SQLSetup includes methods to return information about existing SQL Servers 
	/// and methods to run SQL scripts and check databases.
	/// </summary>
	public class SQLSetup
	{
		//connection sting constants
		private const string SQL_CONNECTION_STRING_START = "data source=";
		private const string SQL_CONNECTION_STRING_END = ";integrated security=SSPI;persist security info=False";
		private const string SQL_AUTH_CONNECTION = "Data Source={0};User Id={1};Password={2};Initial Catalog={3};";

		public enum DBState
		{
			none = 0,
			SQLServerStopped,
			SQLAgentStopped,
			DatabaseNotFound,
			Success
		}


		/// <summary>
		/// Returns a list of the names of all SQL and MSDE servers installed on the system. 
		/// The names are in standard <server>\<instance> format.
		/// </summary>
		/// <returns></returns>
		public static string[] GetInstances()
		{
			try
			{
				string serverName = Environment.MachineName.ToUpper();
				string[] servers = new string[0];

				using (RegistryKey hive = RegistryKey.OpenBaseKey(
					RegistryHive.LocalMachine, RegistryView.Default))
				{
				 
					RegistryKey instanceKey = hive.OpenSubKey(
						@"SOFTWARE\Microsoft\Microsoft SQL Server");
					
					if(instanceKey == null)
					{
						// The system may have MSDE, try lookling there
						instanceKey = hive.OpenSubKey(
							@"SOFTWARE\Microsoft\MSQLServer");

						if(instanceKey != null)
							// MSDE seems to be on this system, and for MSDE
							// we have to connect to localhost instead of the 
							// machine's name
							servers = new string[] { "localhost" };
				
						return servers;
					}

					// First, get a list of all instances
					servers = instanceKey.GetValue("InstalledInstances") as string[];
					if(servers == null)
						return new string[0];

					// Then, we need to append the machine's name to the server links
					ArrayList subKeys = new ArrayList( instanceKey.GetSubKeyNames() );

					for(int i = 0; i < servers.Length; i++)
						if(subKeys.Contains(servers[i]))
							servers[i] = String.Format("{0}\\{1}", 
								serverName, servers[i]);
						else servers[i] = "localhost";

					return servers;
				
				} // end using RegistryKey
				
			} // end try
			
			catch
			{
				// That's because of the SECURITY on this RegKey...
				// parent RegKeys (HKLM) deem their children more important than
				// they are so we get an error
				throw new Exception("Unable to lookup local instances of SQL Server or MSDE");
			}
		}



		/// <summary>
		/// Reads a SQL script from a file
		/// </summary>
		/// <param name="file">Full name and path of the file containing the script to be read</param>
		/// <returns>A complete SQL Script</returns>
		public static string GetSql(string file)
		{
			Stream stream = new FileStream(file, FileMode.Open, FileAccess.Read); 
			string sql = new StreamReader(stream).ReadToEnd(); 
			stream.Close();
			return sql;
		}
		/// <summary>
		/// Executes a SQL script. 
		/// </summary>
		/// <remarks>
		/// The script must be of the form: 
		///     [SQL...]
		///     GO
		///     [SQL...]
		///     GO
		/// </remarks>
		/// <param name="sql">SQL Script</param>
		/// <param name="DbServer"></param>
		/// <param name="saLogin"></param>
		/// <param name="saPwd"></param>
		public static void RunSql(string sql, string DbServer, string saLogin, string saPwd)
		{
			SqlConnection conn = new SqlConnection(String.Format(SQL_AUTH_CONNECTION,DbServer,saLogin,saPwd,"master") );
			SqlCommand objCmd = new SqlCommand(sql, conn);

			// check if we need to run a sequential series of commands
			if(sql.IndexOf("\nGO") > -1)
				try
				{
					conn.Open();
					while(sql.IndexOf("\nGO") > -1)
					{
						objCmd.CommandText = sql.Substring(0, sql.IndexOf("\nGO"));
						objCmd.ExecuteNonQuery();
						sql = sql.Remove(0, sql.IndexOf("\nGO") + 3);
					}
					// the text after the last GO is the final command
					if(sql.Trim() != "")
					{
						objCmd.CommandText = sql;
						objCmd.ExecuteNonQuery();
					}
				}
				catch(Exception e)
				{
					throw e;
				}
				finally
				{
					conn.Close();
				}
			else
				// or a single command
				try
				{
					conn.Open();
					objCmd.ExecuteNonQuery();
				}
				catch(Exception e)
				{
					throw e;
				}
				finally
				{
					conn.Close();
				}
		}

		/// <summary>
		/// Tests the connections to a SQL Server
		/// </summary>
		/// <param name="SQLInstance"></param>
		/// <returns></returns>
		public static DBState TestServerConnection(string SQLInstance)
		{
			return DatabaseExists(SQLInstance , "master");
		}

		/// <summary>
		/// Tests the corresponding SQL Services. 
		/// </summary>
		/// <returns></returns>
		public static DBState TestSQLServices()
		{
			ServiceController controller = new ServiceController();
			controller.MachineName = Dns.GetHostName();
		
			controller.ServiceName = "MSSQLSERVER";
			if(controller.Status == ServiceControllerStatus.Running)
			{
				controller.ServiceName = "SQLSERVERAGENT";
				if(controller.Status != ServiceControllerStatus.Running)
				{
					return DBState.SQLAgentStopped;
				}
				return DBState.Success;
			}
			return DBState.SQLServerStopped;
		}
		/// <summary>
		/// Checks if a database exists. 
		/// </summary>
		/// <param name="SQLInstance"></param>
		/// <param name="DatabaseName"></param>
		/// <returns></returns>
		public static DBState DatabaseExists(string SQLInstance, string DatabaseName)
		{
			const string CHECKDBQRY = "SELECT * FROM sysdatabases WHERE [name] = @name";
			String connectionStr = "Integrated Security=true;Database=master;Data Source=";  
			SqlConnection conn = new SqlConnection(connectionStr + SQLInstance);
			SqlCommand objCmd = new SqlCommand(CHECKDBQRY);
			objCmd.Parameters.AddWithValue("@name", DatabaseName);
			try
			{
				conn.Open();
				objCmd.Connection = conn;
				objCmd.CommandType = CommandType.Text;
				objCmd.ExecuteScalar().ToString();
				conn.Close();
				return DBState.Success;
			}
			catch
			{
				return DBState.DatabaseNotFound;
			}
			finally
			{
				objCmd.Dispose();
				conn.Dispose();
			}
		}
	}
}
