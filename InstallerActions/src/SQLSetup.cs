/*
 * Static helpers for local SQL Server work: finding instances in the registry, reading script
 * files, running them with Windows authentication and testing a connection. SelectDB calls
 * GetInstances and TestServerConnection. Both SelectDB and the uninstall step run scripts through
 * GetSql and RunSql.
 */
using System;
using System.Data;
using System.IO;
using Microsoft.Win32;
using System.Collections;
using System.Data.SqlClient;

namespace InstallerActions{
	public class SQLSetup{
    
		private const string SQL_CONNECTION_STRING_START = "data source=";
		/// <summary>
		/// The connection string is start + instance + end, for example data
		/// source=HOST\INST;integrated security=SSPI;persist security info=False.
		/// </summary>
		private const string SQL_CONNECTION_STRING_END = ";integrated security=SSPI;persist security info=False";

		public SQLSetup(){	}
    
		public static string[] GetInstances(){
			try{
				string ServerName = System.Environment.MachineName.ToUpper ();
                
				string[] Instances = new String[]{};
                
				// Opens this machine's own registry, so the Remote Registry service is not needed;
				// the upper-cased machine name prefixes the instance names.
				using(RegistryKey baseKey = RegistryKey.OpenBaseKey (RegistryHive.LocalMachine, RegistryView.Default)){
					RegistryKey regKey = baseKey.OpenSubKey (@"SOFTWARE\Microsoft\Microsoft SQL Server");
					if (regKey == null){
						// When the newer key is absent, the older key alone means a single default
						// instance, shown as localhost; with neither key the list is empty.
						regKey = baseKey.OpenSubKey (@"SOFTWARE\Microsoft\MSQLServer");
						if (regKey != null){
							Instances = new String[]{"localhost"};
						}
						return Instances;
					}

					Instances = regKey.GetValue("InstalledInstances") as String[];
					if (Instances == null) {
						return new String[0];
					}

					// Example: InstalledInstances {INST1, INST2} with only INST2 among the subkeys
					// gives {localhost, HOST\INST2}.
					ArrayList subKeys = new ArrayList(regKey.GetSubKeyNames());
					for (int i = 0; i < Instances.Length; i++) {
						if (subKeys.Contains(Instances[i])) {
							Instances[i] = string.Format("{0}\\{1}", ServerName, Instances[i]);
						}
						else {
							// If instance isn't one of the subkeys (that contains the complete server-instance)
							// then it must be the name of the server
							Instances[i] = "localhost";
						}
					}
					return Instances;
				}
			}
			catch{
				// Any registry failure becomes this single exception, which reaches SelectDB's
				// Load handler.
				throw new System.Exception("No se pueden buscar instancias locales de SQL Server ni MSDE");
			}

		}

    
		public static string GetSql(String file){
			Stream fs = new FileStream(file, FileMode.Open, FileAccess.Read);
			string strOutput = new StreamReader(fs).ReadToEnd();
			fs.Close();
			return strOutput;                        
		}// GetSql.     
    
		public static void RunSql(string sql, string strDBInstanceName){
			SqlConnection connection = new SqlConnection(SQL_CONNECTION_STRING_START + strDBInstanceName + SQL_CONNECTION_STRING_END);
			// I used a SqlCommand as it contains a single connection, 
			// and it was closing the connection. A SqlConnection seems to time out.
			SqlCommand cmd = new SqlCommand(sql, connection);
			// Scripts are split at each \nGO, so "A\nGO\nB" runs "A" and then "\nB"; text after the
			// last \nGO runs as the final batch unless it is blank. One connection serves all
			// batches and is closed in finally.
			if(sql.IndexOf("\nGO") > -1){
				try{
					connection.Open();
					while(sql.IndexOf("\nGO") > -1){
						cmd.CommandText = sql.Substring(0,sql.IndexOf("\nGO"));
						cmd.ExecuteNonQuery();
						// Removing index+3 characters drops the newline and GO; the rest of that
						// line stays in the next batch.
						sql = sql.Remove(0,sql.IndexOf("\nGO") + 3);
					}
					if(sql.Trim() != ""){
						cmd.CommandText = sql;
						cmd.ExecuteNonQuery();
					}
				}
				finally{
					connection.Close();
				}
			}
			else{
				try{
					connection.Open();
					cmd.ExecuteNonQuery();
				}
				finally{
					connection.Close();
				}
			}
		}
        
		public static bool TestServerConnection(string SQLInstance){
			// A connection test is a lookup of master, which every server has.
			return DatabaseExists(SQLInstance, "master");
		}

		/// <summary>
		/// Returns true only when the connection opens and a sysdatabases row with that name
		/// exists. With no row, ExecuteScalar yields null and ToString throws, so the catch returns
		/// false, as it does for any connection error.
		/// </summary>
		public static bool DatabaseExists(string SQLInstance, string DatabaseName) {
			SqlConnection connection = new SqlConnection("Integrated Security=true;Database=master;Data Source=" + SQLInstance);
			SqlCommand command = new SqlCommand("SELECT * FROM sysdatabases WHERE [name] = @name");
			command.Parameters.AddWithValue("@name", DatabaseName);
			try{
				connection.Open();
				command.Connection = connection;
				command.CommandType = CommandType.Text;
				command.ExecuteScalar().ToString();
				connection.Close();
				return true;
			} catch{
				return false;
			} finally{
				command.Dispose();
				connection.Dispose();
			}
		}
	}
}    
