using System; 
using System.IO; 
using System.Diagnostics; 
using System.Management; 
using System.Collections; 
using System.DirectoryServices;
using Microsoft.Win32;

namespace CMRC
{
	/// <summary>
	/// General utilities to support setup
	/// </summary>
	public class Utils
	{ 
		public static bool shareCreated = false;
		static string machineName;
		static ArrayList pids;
		public static string logPath = null;

		/// <summary>
		/// Static constructor
		/// </summary>
		static Utils()
		{
			machineName = System.Environment.GetEnvironmentVariable("COMPUTERNAME"); 
			pids = ArrayList.Synchronized(new ArrayList()); 
		}  

		/// <summary>
		/// Checks to see if a directory exists
		/// </summary>
		/// <param name="machine">The machine name or IP number</param>
		/// <param name="path">The path delimited by<b>\\</b></param>
		/// <returns>true or false</returns>
		public static bool DirectoryExists(string machine, string path)
		{
			try
			{ 
				path = FixPath(path); 
				string uri = @"\\" + machine + @"\root\CIMV2:Win32_Directory.Name=""" + path + @"""";
				ManagementObject myDirectoryObject = new ManagementObject(uri); 
				myDirectoryObject.Get();
				return true; 
			} 
			catch
			{ 
				return false;
			} 
		} 

		/// <summary>
		/// Create a remote share
		/// </summary>
		/// <param name="machine"></param>
		/// <param name="path"></param>
		/// <param name="shareName"></param>
		/// <returns></returns>
		public static string CreateShare(string machine, string path, string shareName)
		{
			if(!DirectoryExists(machine, path))
				CreateDirectory(machine, path);

			ManagementClass shareClass = new ManagementClass(@"\\" + machine + @"\root\CIMV2:Win32_Share");
			object[] methodArgs = {path, shareName, 0, null, "", null, null};
			if(Convert.ToUInt32(shareClass.InvokeMethod("Create", methodArgs)) != 0)
				throw new ApplicationException(string.Format("Could not create share {0} on {1}", shareName, machine));
			shareCreated = true;
			return @"\\" + machine + @"\" + shareName;
		}

		/// <summary>
		/// Deletes a remote share
		/// </summary>
		/// <param name="machine">The machine name or IP address</param>
		/// <param name="shareName">The name of the share</param>
		public static void DeleteShare(string machine, string shareName)
		{
			ManagementObject share = new ManagementObject( @"\\" + machine + @"\root\CIMV2:Win32_Share.Name=""" + shareName + @"""" );
			share.Delete(); 
		}

		/// <summary>
		/// Ensures that a path is formatted correctly
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static string FixPath(string path)
		{
			try
			{
				return System.Text.RegularExpressions.Regex.Replace(path, @"\\", @"\\"); 
			}
			catch
			{
				throw new ApplicationException(string.Format("Need to specify full path: {0}", path));
			}
		}
		/// <summary>
		/// Creates a remote directory.
		/// </summary>
		/// <param name="machine">The machine name or IP address</param>
		/// <param name="path">The full path delimited with <b>\</b></param>
		public static void CreateDirectory(string machine, string path)
		{
			if(path != null && path.IndexOf('"') > -1)
				throw new ApplicationException(string.Format("Could not create directory {0} on {1}", path, machine));
			string createDir = @"md """ + path + @"""";
			Utils.Execute(createDir, machine, 0, false);
			if(!DirectoryExists(machine, path))
				throw new ApplicationException(string.Format("Could not create directory {0} on {1}", path, machine));
		}

		/// <summary>
		/// Executes a command
		/// </summary>
		/// <param name="cmd">The command to execute</param>
		/// <param name="args">Any arguments</param>
		/// <returns>The command's return code</returns>
		public static int Run(string cmd, string args)
		{
			return Run(cmd, args, ".");
		}
		/// <summary>
		/// Executes a command
		/// </summary>
		/// <param name="cmd">The command to execute</param>
		/// <param name="args">Any arguments</param>
		/// <param name="directory">The working directory of the command</param>
		/// <returns>The command's return code</returns>
		public static int Run(string cmd, string args, string directory)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo("cmd.exe", @"/Q /C cd /D """ +
				directory + @""" && " + cmd + " " + args);
			startInfo.WindowStyle = ProcessWindowStyle.Hidden;
			
			Process p = Process.Start(startInfo);
			p.WaitForExit();
			return p.ExitCode;
		}
		 
		/// <summary>
		/// Executes a command on the target machine
		/// </summary>
		/// <param name="cmd">The command to be executed</param>
		/// <param name="machine">The target machine</param>
		/// <param name="timeoutSeconds">The amount of time in seconds to wait for process
		/// completion before aborting</param>
		public static void Execute(string cmd, string machine, int timeoutSeconds)
		{
			Execute(cmd, machine, timeoutSeconds, true);
		}
		/// <summary>
		/// Executes a command on the target machine
		/// </summary>
		/// <param name="cmd">The command to be executed</param>
		/// <param name="machine">The target machine</param>
		/// <param name="timeoutSeconds">The amount of time in seconds to wait for process
		/// completion before aborting</param>
		/// <param name="useTempFile">Indicates if the command needs to be wrapped with a batch
		/// file before execution</param>
		public static void Execute(string cmd, string machine, int timeoutSeconds, bool useTempFile)
		{ 
			if(machine.ToLower() == Utils.machineName.ToLower() || 
				machine.ToLower() == "localhost")
				Run(cmd, ""); 
			else
			{
				bool hasTimeout = (timeoutSeconds > 0);
				string tempFile = null; 
				if(useTempFile)
				{
				} 
				else
					cmd = "cmd /Q /C " + cmd;

				ManagementPath.DefaultPath = new ManagementPath(@"\\" + machine + @"\root\cimv2"); 
				ManagementClass process = new ManagementClass("Win32_ProcessStartup");
				ManagementObject startup = process.CreateInstance();
				startup["ShowWindow"] = 0; 
				ManagementClass targetProcess = new ManagementClass("Win32_Process");

				ManagementEventWatcher w = new ManagementEventWatcher("select * from __instancedeletionevent " +
					"WITHIN 0.1 where Targetinstance ISA 'Win32_Process'");
				w.EventArrived += new EventArrivedEventHandler(ProcessEnd);
			
				pids.Clear();
				w.Start();
				try
				{
					int result = -1;
					object[] methodArgs = {cmd, null, startup, result};
					targetProcess.InvokeMethod("Create", methodArgs );
					if(hasTimeout)
					{
						int pid = Convert.ToInt32(methodArgs[3]);
						DateTime abort = DateTime.Now.AddSeconds(timeoutSeconds);
						while(DateTime.Compare(DateTime.Now, abort) < 0
							&& !pids.Contains(pid))
							
							System.Threading.Thread.Sleep(1000);
				
						if(!pids.Contains(pid))
							throw new ApplicationException("The process is taking too long to complete, aborting");
					}
					else
						System.Threading.Thread.Sleep(500);
				}
				catch(Exception e)
				{
					throw e;
				}
				finally
				{
					if(useTempFile && tempFile != null)
						File.Delete(tempFile);
					w.Stop();
				}
			}
		}
	
		/// <summary>
		/// Sets standard remote access options
		/// </summary>
		/// <param name="mo">A remote management object</param>
		public static void SetOptions(ManagementObject mo, string remoteUser, string remotePassword)
		{
			//Start setting some special access options 
			mo.Scope.Options.Authentication=AuthenticationLevel.Connect; 
			mo.Scope.Options.Impersonation=ImpersonationLevel.Impersonate; 
			mo.Scope.Options.EnablePrivileges=true; 

			if(remoteUser != null && remotePassword != null)
			{
				mo.Scope.Options.Username=remoteUser;
				mo.Scope.Options.Password=remotePassword;
			}
		}

		//Callback for process end event
		static void ProcessEnd(object sender, EventArrivedEventArgs e)
		{
			object id = ((ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].
				Value).Properties["Handle"].Value;
			pids.Add(Convert.ToInt32(id));
		}
		/// <summary>
		/// Copies all the files and subdirectories (if any) of a directory. 
		/// </summary>
		/// <param name="source"></param>
		/// <param name="target"></param>
		/// <param name="pattern"></param>
		/// <returns></returns>
		public static int DeepCopy(string source, string target, string pattern)
		{
			// recursively copy a directory and its contents 

			//1 make sure the target directory exists
			Directory.CreateDirectory(target); 

			//2 copy all files at the source level
			string[] files = Directory.GetFiles(source, pattern);
			int count = 0;

			foreach (string file in files)
			{
				FileInfo f = new FileInfo(file); 
				string dest = Path.Combine(target, f.Name);
				File.Copy(f.FullName, dest, true);
				count++;
			}

			//3 copy all subdirectories
			string[] dirs = Directory.GetDirectories(source); // no pattern here!
			foreach (string dir in dirs)
			{
				DirectoryInfo d = new DirectoryInfo(dir); 
				string dest = Path.Combine(target, d.Name);
				count += DeepCopy(d.FullName, dest, pattern);
			}
			return count;
		}
		/// <summary>
		/// Deletes a set of files
		/// </summary>
		/// <param name="path"></param>
		/// <param name="pattern"></param>
		public static void DeleteFiles(string path, string pattern)
		{
			try
			{
				// Delete all the files in the first directory
				string[] files = Directory.GetFiles(path, pattern);
				foreach(string file in files)
				{
					FileInfo source = new FileInfo(file);
					string dest = Path.Combine(path, source.Name);
					File.Delete(dest);
				}
			}
			catch(Exception e)
			{
				throw e;
			}

		}


		/// <summary>
		///     Check if the running .NET Framework version is installed
		/// </summary>
		/// <param name="machine"></param>
		public static void VerifyNETFramework(string machine)
		{			
			RegistryKey hive = RegistryKey.OpenRemoteBaseKey(
				RegistryHive.LocalMachine, machine);
			
			RegistryKey netkey = hive.OpenSubKey(
				@"SOFTWARE\Microsoft\.NETFramework\policy\"); 

			if(!FindNETVersion(netkey, System.Environment.Version))
				throw new ApplicationException(string.Format("The Microsoft.NET Framework {0} does not appear to be installed on {1}", "v" + System.Environment.Version, machine));
		}
		/// <summary>
		///     Check if the specified version number is installed
		/// </summary>
		/// <param name="machine"></param>
		/// <param name="ver"></param>
		public static void VerifyNETFramework(string machine, Version ver)
		{			
			RegistryKey hive = RegistryKey.OpenRemoteBaseKey(
				RegistryHive.LocalMachine, machine);
			
			RegistryKey netkey = hive.OpenSubKey(
				@"SOFTWARE\Microsoft\.NETFramework\policy\"); 
							 
			if(!FindNETVersion(netkey, ver))
				throw new ApplicationException(string.Format("The Microsoft.NET Framework {0} does not appear to be installed on {1}", "v" + ver, machine));
		}
		/// <summary>Checl the presence of the .NET Framework 
		/// </summary>
		/// <param name="machine"></param>
		public static bool IsNETFrameworkInstalled(string machine)
		{	 
			bool installed = false;
			
			try
			{
				RegistryKey hive = RegistryKey.OpenRemoteBaseKey(
					RegistryHive.LocalMachine, machine);
			
				RegistryKey netkey = hive.OpenSubKey(
					@"SOFTWARE\Microsoft\.NETFramework\policy\"); 
				if(netkey != null)
					installed=true; 
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return installed;
			
		}
		
		private static bool FindNETVersion(RegistryKey key, Version v)
		{
			RegistryKey subKey = key.OpenSubKey("v" + v.Major + "." + v.Minor);
			if(subKey == null)
				return false;
			string[] arVersions = subKey.GetValueNames();
			foreach (string s in arVersions)
				if (s == v.Build.ToString())
					return true;

			return false;
		}
		/// <summary>
		/// Checks the presence of an IIS instance
		/// </summary>
		public static void VerifyIIS(string machine)
		{			
			RegistryKey hive = RegistryKey.OpenRemoteBaseKey(
				RegistryHive.LocalMachine, machine);
			RegistryKey iiskey = hive.OpenSubKey(
				@"SOFTWARE\Microsoft\InetStp"); 
			if(iiskey == null)
				throw new ApplicationException(string.Format("IIS does not appear to be installed on {0}", machine));

		}
		
		
		/// <summary>
		/// Returns an IIS VDir given the name of an IIS web site 
		/// </summary>
		/// <param name="iisRoot">Usually "IIS://<b>machine</b>/W3SVC</b>"</param>
		/// <param name="siteName">The site name</param>
		/// <returns></returns>
		public static string FindVDirPath(string iisRoot, string siteName)
		{
			string vDirPath = string.Empty; 
			DirectoryEntry de0 = new DirectoryEntry(iisRoot);
			foreach(DirectoryEntry vdir in de0.Children)
			{
				if(vdir.SchemaClassName.Trim() == "IIsWebServer"
					&& string.Compare(siteName,
					vdir.Properties["ServerComment"].Value.ToString(), true) == 0)
				{
					vDirPath = iisRoot + "/" + vdir.Name + "/Root";
					break;
				}
			}

			return vDirPath;
		}
		/// <summary>
		/// Creates a virtual directory under the given IIS web site
		/// </summary>
		/// <param name="iisroot"></param>
		/// <param name="siteName"></param>
		/// <param name="vdir"></param>
		/// <param name="vclass"></param>
		/// <param name="defPage"></param>
		/// <param name="physicalPath"></param>
		/// <param name="authentication"></param>
		public static void CreateWebSite(string iisroot, string siteName, string vdir, 
			string vclass, string defPage, string physicalPath, 
			int authentication)
		{
			string portalPath = string.Empty;
			DirectoryEntry rootWeb = null; 
			DirectoryEntry portal = null; 
			bool found = false;

			//find the ADsPath

			try
			{
				portalPath = FindVDirPath(iisroot, siteName);
				if(portalPath != string.Empty)
					rootWeb = new DirectoryEntry(portalPath);
				else
					throw new ApplicationException(string.Format("Install VDir: Can't find \"{0}\" web site ", siteName));
			}
			catch(Exception e)
			{
				throw e;
			}

			try
			{
				portal = rootWeb.Children.Find(vdir, "IIsWebDirectory"); 
				rootWeb.Children.Remove(portal);
			}
			catch(Exception)
			{
			}
			try
			{
				portal = rootWeb.Children.Add(vdir,  vclass); 
			}
			catch(Exception)
			{
				portal = new DirectoryEntry(portalPath + @"/" + vdir); 
				found = true;
			}
			portal.Properties["DefaultDoc"][0] = defPage; 
			portal.Properties["DontLog"][0] = true;
			portal.Properties["EnableDefaultDoc"][0] = true;
			portal.Properties["EnableDirBrowsing"][0] = false;
			portal.Properties["Path"][0] = physicalPath; 
			portal.Properties["AuthFlags"][0] = authentication;
			portal.Properties["AccessWrite"][0] = false;
			portal.Properties["AccessScript"][0] = true;
			portal.Properties["ContentIndexed"][0] = false; 
			portal.Properties["AspEnableParentPaths"][0] = false; 
			

			if(!found)
				portal.Invoke("AppCreate2", 2);
			
			portal.CommitChanges();
		}

		
		/// <summary>
		/// Provides a way to configure security on a remote IIS instance
		/// </summary>
		/// <param name="machineName"></param>
		/// <param name="siteName"></param>
		/// <param name="vdirName"></param>
		/// <returns></returns>
		public static DirectoryEntry LocateWebsite(string machineName, string siteName, string vdirName)
		{
			string portalPath = string.Empty;
			DirectoryEntry portal;
			string remote = "IIS://{0}/W3SVC"; 
			
			try
			{
				portalPath = FindVDirPath(string.Format(remote, machineName), siteName);
				portal = new DirectoryEntry(portalPath + "/" + vdirName); 
				object o = portal.Properties["Path"];
			}
			catch
			{
				portal = null; 
				throw new ApplicationException(string.Format("Could not find web site //{0}/{1}/{2}", machineName, siteName, vdirName));
			}
			return portal;
		}
		/// <summary>
		/// Provides a way to log a message either to Console or to a text file
		/// </summary>
		/// <param name="activity">The message to be logged</param>
		public static void Log(string activity)
		{
			if(logPath == null)
				Console.WriteLine(string.Format("[{0}] {1}", System.DateTime.Now, activity));
			else
			{
				StreamWriter log = new StreamWriter(logPath, true, System.Text.Encoding.Default);
				log.WriteLine(string.Format("[{0}] {1}", System.DateTime.Now, activity));
				log.Close();
			}
		}

		public static void Log(Exception e)
		{
			Log(e.ToString());
		}


		public static bool isIIS5Emulation(string serverName)
		{
			string iisRoot = "IIS://{0}/W3SVC";
			bool iis5 = false;

			try
			{
				iisRoot = string.Format(iisRoot, serverName);
				
				using (DirectoryEntry de = new DirectoryEntry(iisRoot))
				{
					iis5 = (bool)de.Properties["IIS5IsolationModeEnabled"][0];
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			return iis5;
		}

		
		public static string FindIIS6AppPoolName(string serverName)
		{
			string iisRoot = "IIS://{0}/W3SVC";
			string defSite = String.Empty;
			string appPoolName = string.Empty;

			try
			{
				iisRoot = string.Format(iisRoot, serverName);
				defSite = iisRoot + "/1/Root";

				using (DirectoryEntry de = new DirectoryEntry(defSite))
				{
					appPoolName = Convert.ToString(de.Properties["AppPoolId"][0]);
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			return appPoolName;
		}
		
		
		public static string FindIIS6AppPoolName(string serverName, string website)
		{
			string iisRoot = "IIS://{0}/W3SVC";
			string defSite = String.Empty;
			string appPoolName = string.Empty;

			try
			{
				iisRoot = string.Format(iisRoot, serverName);
				defSite = FindVDirPath(iisRoot, website);

				using (DirectoryEntry de = new DirectoryEntry(defSite))
				{
					appPoolName = Convert.ToString(de.Properties["AppPoolId"][0]);
				}
			}
			catch (Exception e)
			{
				throw e;
			}

			return appPoolName;
		}
		
		
		
		public static string GetRunningAppPoolID(string serverName, string appPoolName)
		{
			string appPoolIdentity = null;

			try
			{
				string appPool = string.Format("IIS://{0}/W3SVC/AppPools/{1}", serverName, appPoolName);

				using (DirectoryEntry de = new DirectoryEntry(appPool))
				{
					if (de != null)
					{
						int appPoolIdentityType = (int)de.Properties["AppPoolIdentityType"][0];

						switch (appPoolIdentityType)
						{
							case 0:
								appPoolIdentity = "NT AUTHORITY\\SYSTEM";
								break;

							case 1:
								appPoolIdentity = "NT AUTHORITY\\LOCAL SERVICE";
								break;

							case 2:
								appPoolIdentity = "NT AUTHORITY\\NETWORK SERVICE";
								break;

							case 3:
								appPoolIdentity = de.Properties["WAMUserName"][0] as string;
								break;
						}
					}
				}
			}
			catch (Exception e)
			{
				throw e;
			}
			return appPoolIdentity;
		}
		
		public static string GetASPApplicationID(string serverName)
		{
			string defaultID = serverName.ToUpper() + "\\ASPNET";
			
			try
			{
				//if ASP application is not running in IIS5 compatibility mode
				if (!isIIS5Emulation(serverName))
				{
					string appPoolName = FindIIS6AppPoolName(serverName);
					defaultID = GetRunningAppPoolID(serverName, appPoolName);
				}
			}
			catch {}

			return defaultID;
		}


		
		public static string GetASPApplicationID(string serverName, string website)
		{
			string defaultID = serverName.ToUpper() + "\\ASPNET";
			
			try
			{
				//if ASP application is not running in IIS5 compatibility mode
				if (!isIIS5Emulation(serverName))
				{
					string appPoolName = FindIIS6AppPoolName(serverName, website);
					defaultID = GetRunningAppPoolID(serverName, appPoolName);
				}
			}
			catch {}

			return defaultID;
		}



		
		/// <summary>
		/// Creates an user on the local system
		/// </summary>
		/// <param name="targetMachine"></param>
		/// <param name="newUserLogin"></param>
		/// <param name="newUserPwd"></param>
		public static void CreateLocalUserAccount(string targetMachine, string newUserLogin, string newUserPwd)
		{
			try
			{
				DirectoryEntry machine = new DirectoryEntry("WinNT://" + targetMachine + ",computer");
				DirectoryEntry de;
				try
				{
					de = machine.Children.Find(newUserLogin, "user"); 
					machine.Children.Remove(de);
				}
				catch(Exception)
				{
				}
				de = machine.Children.Add(newUserLogin,"user");
				de.Properties["description"].Add("User Created for Starter Kits Impersonation");
				de.Properties["userFlags"].Add(512);
				de.Properties["userFlags"].Add(65536);
				de.Properties["userFlags"].Add(64);
				de.Invoke("SetPassword",	new Object[] {newUserPwd});
					
				de.CommitChanges();
			}
			catch(Exception e)
			{
				throw e;
			}
		}

	}
}
