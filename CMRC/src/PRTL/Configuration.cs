/*
 * Command-line setup program that installs a portal web application, its SQL Server database, or
 * both, driven by name=value settings. Settings start from defaults, are overridden by setup.ini
 * beside the executable and then by command-line arguments, and are kept in one shared collection
 * that the later steps read. Main calls Init, which builds and validates the settings and works
 * out the copy target, the IIS-side path and the web connection string. It then calls Config,
 * which dispatches on INSTALL_OPTION to file copying, IIS and Web.config setup, or SQL script
 * execution. Failures are logged, rethrown up to Main and turned into exit code -1.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Specialized;
using CMRC;
using System.ServiceProcess ;
using System.Management;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.DirectoryServices;

namespace PRTL
{  
	/// <summary>
	/// Holds the state of one installation run: Init fills the instance fields and Config and the
	/// install steps read them, so an instance serves a single run.
	/// </summary>
	internal class Configuration
	{
		#region Args
		/// <summary>
		/// Format slots are {0} server, {1} login, {2} password and {3} database; Init uses this
		/// form for the web connection string when DB_CONNECTION is sql.
		/// </summary>
		private static readonly string _sqlAuthConnectionString= "Data Source={0};User Id={1};Password={2};Initial Catalog={3};";
		private static readonly string _sspiConnectionString= "server={0};Trusted_Connection=true;database={1};";
		/// <summary>
		/// Subfolder beside the executable; UpdateWebConfig reads its webcopy.config template from
		/// here.
		/// </summary>
		private static readonly string _miscFolderName = "Misc" ;
	
		/// <summary>
		/// Keys into the settings collection; CreateVariables seeds the listed ones with defaults
		/// before setup.ini and the command line overwrite them.
		/// </summary>
		private static readonly string INSTALL_OPTION = "INSTALL_OPTION";
		private  static readonly string IIS_SERVER = "IIS_SERVER";
		private  static readonly string TARGETDIR = "TARGET_DIR";
		private  static readonly string DB_CONNECTION = "DB_CONNECTION";
		private  static readonly string DB_NAME = "DB_NAME";
		private  static readonly string DB_SERVER = "DB_SERVER";
		private  static readonly string WEBSITE = "WEB_SITE";
		private  static readonly string VDIR = "VDIR";
		private static readonly string WEBFILESDIR = "WEB_FILES_DIR";
		private static readonly string DBFILESDIR = "DB_FILES_DIR" ;
		private static readonly string DB_OWNER_LOGIN = "DB_OWNER_LOGIN" ;
		private static readonly string DB_OWNER_PWD = "DB_OWNER_PWD";
		private static readonly string SQL_ADMIN_USER = "SQL_ADMIN_USER" ;
		private static readonly string SQL_ADMIN_PWD = "SQL_ADMIN_PWD"; 
		private static readonly string LOG_FILE = "LOG_FILE";
		private static readonly string ASP_IMPERSONATE_ID = "ASP_IMPERSONATE_ID";
		private static readonly string ASP_IMPERSONATE_PWD = "ASP_IMPERSONATE_PWD"; 
		/// <summary>
		/// This name is mixed case while names read from input are uppercased; it still matches
		/// because a default NameValueCollection compares keys case-insensitively.
		/// </summary>
		private  static readonly string APP_CODE = "Application_Code";
#endregion

		/// <summary>
		/// Set from COMPUTERNAME in Init before CreateVariables runs, because CreateVariables
		/// compares IIS_SERVER against it.
		/// </summary>
		private string _machineName;
		/// <summary>
		/// The merged settings; every step after Init reads its inputs from here or from values
		/// derived from it.
		/// </summary>
		private NameValueCollection _variables;
		private FileInfo _programFile;
		/// <summary>
		/// Init appends a new GUID for remote installs so each run uses a distinct share, and the
		/// same suffixed name is later passed to Utils.DeleteShare.
		/// </summary>
		private string _tempShareName = "SKPRTL_TempShare";
		/// <summary>
		/// The application folder as the IIS server sees it (TARGET_DIR plus _appName), given to
		/// IIS as the virtual directory path; _copyTargetDir is where this process writes, either
		/// that same local path or the folder reached through the temporary share.
		/// </summary>
		private string _webdir;
		private string _copyTargetDir;
		private string _webConnectionString;
		/// <summary>
		/// CreateVariables appends a {0} segment to this location, and InstallWebComponents fills
		/// it once with a GUID.
		/// </summary>
		private string _registrykeyLocation = @"SOFTWARE\Microsoft\ASP.NET\StarterKits\PortalVBVS";
        private string _appName = "PortalCSVS";
        /// <summary>
        /// Starts true and is cleared only in CreateVariables when IIS_SERVER names this machine;
        /// Init reads it to choose between a local path and a share.
        /// </summary>
        private bool _isRemoteInstall = true;

		[STAThread]
		static int Main(string[] args)
		{
			int exitCode=0;
			Configuration prtl=null;
			try
			{
				// Init must finish before Config, since it fills _variables, validates them and
				// sets the paths and connection string that Config uses.
				prtl = new Configuration();
				prtl.Init(args);
				Utils.Log("Setup Initialized ...");
				prtl.Config(prtl._variables);
			}
			catch(Exception e)
			{
				Utils.Log(e);
				Console.WriteLine(e.Message);
				// Any exception from Init or Config ends with exit code -1; otherwise 0 is
				// returned.
				exitCode = -1;
			}
			
			return exitCode;
		}

		void Init(string[] argv)
		{

			try
			{
				// The executable's own location; CreateVariables reads setup.ini from this folder
				// and the install steps find the Misc folder here, so it is set first.
				_programFile = new FileInfo(typeof(Configuration).Module.FullyQualifiedName);
                _machineName = Environment.GetEnvironmentVariable("COMPUTERNAME");
				_variables = CreateVariables(argv);
				// The log path comes from the settings, so it can only be applied once they are
				// built.
				Utils.logPath  = _variables[LOG_FILE];
				// Validation runs before any share is created, so bad settings stop setup before
				// anything is done on the IIS server.
				ValidateInputs(_variables);
                
                if (!_isRemoteInstall)
                    _copyTargetDir = Path.Combine(_variables[TARGETDIR], _appName);
                else
                {
                    // The share name becomes SKPRTL_TempShare followed by the text of a new GUID.
                    _tempShareName+= Guid.NewGuid().ToString();
                    // The value returned by Utils.CreateShare becomes the writable root for
                    // TARGET_DIR on the remote server, and the application folder name is added
                    // below it.
                    _copyTargetDir = Utils.CreateShare(_variables[IIS_SERVER], _variables[TARGETDIR], _tempShareName);
                    _copyTargetDir = Path.Combine(_copyTargetDir, _appName);
                }

                _webdir = Path.Combine(_variables[TARGETDIR], _appName);
                
                // DB_CONNECTION may be empty for the db option; then no case matches and
                // _webConnectionString stays null. Only the web steps read it, and
                // ValidateWebInputs requires sql for them.
                switch (_variables[DB_CONNECTION].ToLower())
				{
					case "sql":
						// The database owner's credentials, not the SQL admin's, go into the web
						// connection string.
						_webConnectionString=string.Format(_sqlAuthConnectionString,_variables[DB_SERVER], _variables[DB_OWNER_LOGIN], _variables[DB_OWNER_PWD],_variables[DB_NAME]);
						break;
					case "integrated":
						_webConnectionString=string.Format(_sspiConnectionString,_variables[DB_SERVER],_variables[DB_NAME]);
						throw new ApplicationException("Trusted Connection is not yet supported for this installation");
				}
				
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}

		NameValueCollection CreateVariables(string[] argv)
		{
			NameValueCollection nv = new NameValueCollection();
			try
			{
				// Seeding each key listed here with a value lets later checks compare against
				// string.Empty instead of null; IIS_SERVER defaults to localhost.
				nv[INSTALL_OPTION] = "";
				nv[IIS_SERVER] = "localhost";
				nv[TARGETDIR] = "";
				nv[DB_CONNECTION] = "";
				nv[DB_NAME] = "";
				nv[DB_SERVER] = "";
				nv[WEBSITE] = "";
				nv[VDIR] = "";
				nv[DB_OWNER_LOGIN] = "";
				nv[DB_OWNER_PWD] = "";
				nv[SQL_ADMIN_USER] = "";
				nv[SQL_ADMIN_PWD] = "";
				nv[WEBFILESDIR] = "";
				nv[DBFILESDIR] = "";
				nv[ASP_IMPERSONATE_ID] = "";
				nv[ASP_IMPERSONATE_PWD] = "";		
				nv[APP_CODE] = "";

				// Group 1 is the name (letters, digits, dot, underscore) and group 2 is everything
				// after the first '='. Because the pattern has groups, rx.Split returns the empty
				// text before the match, the two captures, then the empty text after. So index 1
				// holds the name and index 2 the value: DB_NAME=Portal gives DB_NAME and Portal,
				// while A=b=c gives A and b=c.
				Regex rx = new Regex(@"^([.a-zA-Z_0-9]+)=(.*)$"); 
			
				
				// Lines of setup.ini that do not match the pattern, such as blank lines, are
				// skipped; a missing file throws and stops setup.
				using (StreamReader sr = new StreamReader(Path.Combine(_programFile.DirectoryName,"setup.ini")))
				{
					while(sr.Peek()!= -1)
					{
						string line = sr.ReadLine();
						Match m = rx.Match(line);
						if(m != Match.Empty)
						{
							string[] nameValue = rx.Split(line);
							// Keys and values from the ini file are trimmed and keys are
							// uppercased; a repeated key keeps its last value.
							nv[nameValue[1].Trim().ToUpper()] = nameValue[2].Trim();
						}
					}
				}

				rx = new Regex(@"^([.a-zA-Z_0-9]+)=(.*)$"); 
				// Arguments are read after the ini file, so they override it; unlike ini lines, a
				// malformed argument aborts setup, and its name and value are not trimmed.
				for(int i=0; i<argv.Length; i++)
				{
					Match m = rx.Match(argv[i]);
					if(m == Match.Empty)
						throw new ApplicationException(String.Format("Expected name value pair, not {0}",argv[i]));
					
					string[] nameValue = rx.Split(argv[i]);
					nv[nameValue[1].ToUpper()] = nameValue[2];
				}

                // Either localhost or this machine's name counts as a local install and is
                // normalized to the machine name; any other server stays remote.
                if (nv[IIS_SERVER].ToLower() == "localhost" || nv[IIS_SERVER].ToLower() == _machineName.ToLower())
                {
                    nv[IIS_SERVER] = _machineName;
                    _isRemoteInstall = false;
                }

                // Application_Name and RegKey_ConnString are optional and replace the defaults
                // only when present; after the Path.Combine the registry location ends in \{0},
                // for example ...\PortalVBVS\{0}.
                _appName = (nv["Application_Name"] != null) ? nv["Application_Name"] : _appName;
                _registrykeyLocation = (nv["RegKey_ConnString"] != null) ? nv["RegKey_ConnString"] : _registrykeyLocation ;
                _registrykeyLocation = Path.Combine(_registrykeyLocation, @"{0}");


			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
			
			
			return nv;
		}		

		/// <summary>
		/// Checks shared by every option that copies web files: the required names, a source folder
		/// that contains DesktopPortalBanner.ascx, and a drive-letter TARGET_DIR.
		/// </summary>
		void ValidateCopyOnly(NameValueCollection inputs)
		{
			try
			{
				if(inputs[WEBFILESDIR]==string.Empty || inputs[TARGETDIR] == string.Empty || inputs[IIS_SERVER]==string.Empty)
					throw new ApplicationException("Must specify IIS_SERVER, WEB_FILES_DIR and TARGET_DIR for INSTALL_OPTION=COPY_ONLY/WEB/FULL");
				
				if(!File.Exists(Path.Combine(inputs[WEBFILESDIR],"DesktopPortalBanner.ascx")))
					throw new ApplicationException("Please make sure " + inputs[WEBFILESDIR] + " is the right source for Portal web files");

				string path = inputs[TARGETDIR];
               
				// Only drive-letter paths such as C:\Inetpub\Portal pass, and UNC or relative
				// paths are rejected; GetFullPath then throws for paths with invalid characters,
				// and its result is not kept.
				Regex regEx = new Regex(@"^([a-zA-Z]):\\(.*)");
				Match m = regEx.Match(path);

				if(m != Match.Empty)
				{
					try
					{
						path = Path.GetFullPath(path);
					}
					catch(Exception)
					{
						throw new ApplicationException("TARGETDIR is not a valid fully qualified path: " + path);
					}
				}
				else
					throw new ApplicationException("TARGETDIR input must be a fully qualified path - " + path);					
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		void ValidateWebInputs(NameValueCollection inputs)
		{
			try
			{
				// Web and full installs also need the IIS site, the virtual directory and the
				// database fields; DB_OWNER_PWD is not required here.
				if(inputs[WEBFILESDIR]==string.Empty || inputs[TARGETDIR] == string.Empty || inputs[IIS_SERVER]==string.Empty || inputs[WEBSITE]==string.Empty || inputs[VDIR]==string.Empty || inputs[DB_CONNECTION]==string.Empty || inputs[DB_SERVER]==string.Empty || inputs[DB_NAME]==string.Empty || inputs[DB_OWNER_LOGIN]==string.Empty)
					throw new ApplicationException("Must specify WEB_FILES_DIR, TARGET_DIR, IIS_SERVER, WEB_SITE, VDIR, DB_CONNECTION, DB_SERVER, DB_NAME, DB_OWNER_LOGIN for INSTALL_OPTION=WEB/FULL");
				
				ValidateCopyOnly(inputs);
				
				if(inputs[DB_CONNECTION].ToLower()!="sql")
					throw new ApplicationException("DB_CONNECTION must be SQL");

				string machinePath=string.Format(@"IIS://{0}/W3SVC",inputs[IIS_SERVER]);
				string website = Utils.FindVDirPath(machinePath,inputs[WEBSITE]);
				
				if(website == string.Empty )
					throw new ApplicationException(string.Format("Make sure IIS_SERVER: {0} and WEBSITE: {1} are correct",inputs[IIS_SERVER],inputs[WEBSITE]));
								
				if(!Utils.IsNETFrameworkInstalled(inputs[IIS_SERVER]))
					throw new ApplicationException(string.Format("Make sure .NET Framework is installed on {0}",inputs[IIS_SERVER]));
			}
			catch(Exception e)
			{
				throw e;
			}
		}

		void ValidateDBInputs(NameValueCollection inputs)
		{
			try
			{
				// SQL_ADMIN_PWD may be empty, since only the admin user name is required.
				if(inputs[DBFILESDIR]==string.Empty || inputs[DB_SERVER]==string.Empty || inputs[DB_NAME]==string.Empty || inputs[DB_OWNER_LOGIN]==string.Empty || inputs[DB_OWNER_PWD]==string.Empty || inputs[SQL_ADMIN_USER]==string.Empty)
					throw new ApplicationException("Must specify DB_FILES_DIR, DB_SERVER, DB_NAME, DB_OWNER_LOGIN, DB_OWNER_PWD, and SQL_ADMIN_USER for INSTALL_OPTION=DB/FULL");
				
				if(!File.Exists(Path.Combine(inputs[DBFILESDIR],"CreateDB.sql")))
					throw new ApplicationException("Please make sure " + inputs[DBFILESDIR] + " is the right source for Portal DB scripts");

				// A trial query against master with the admin credentials, so a failed connection
				// or login throws here, before any files are copied or scripts are run.
				SQLSetup.RunSql("Select * from sysservers",inputs[DB_SERVER],inputs[SQL_ADMIN_USER],inputs[SQL_ADMIN_PWD]);

			}
			catch(Exception e)
			{
				throw e;
			}
		}

		void ValidateInputs(NameValueCollection inputs)
		{
			try
			{
				// Option names are compared case-insensitively through ToLower; full validates web
				// inputs before DB inputs, the same order in which Config installs them.
				switch(inputs[INSTALL_OPTION].ToLower())
				{
					case "web":
						ValidateWebInputs(inputs);
						break;

					case "db":
						ValidateDBInputs(inputs);
						break;

					case "full":
						ValidateWebInputs(inputs);
						ValidateDBInputs(inputs);
						break;

					case "copy_only":
						ValidateCopyOnly(inputs);
						break;

					default :
						throw new ApplicationException("Expected WEB/DB/FULL/COPY_ONLY for INSTALL_OPTION");
				}
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}
		
		public void Config(NameValueCollection cmdArgs)
		{
			try
			{
				// The option names must match those in ValidateInputs, since Init has already
				// rejected any other value.
				switch(cmdArgs[INSTALL_OPTION].ToLower())
				{
					case "web":
						InstallWebComponents(cmdArgs[WEBFILESDIR],_copyTargetDir, _webdir, cmdArgs[IIS_SERVER], cmdArgs[WEBSITE], cmdArgs[VDIR], "default.aspx", _webConnectionString);
						break;

					case "db":
						InstallDBComponents(cmdArgs[DBFILESDIR], cmdArgs[DB_SERVER], cmdArgs[DB_NAME], cmdArgs[SQL_ADMIN_USER], cmdArgs[SQL_ADMIN_PWD],cmdArgs[DB_OWNER_LOGIN], cmdArgs[DB_OWNER_PWD]);
						break;

					case "full":
						// In a full install the web part runs first, so a web failure stops setup
						// before any database script runs.
						InstallWebComponents(cmdArgs[WEBFILESDIR],_copyTargetDir, _webdir, cmdArgs[IIS_SERVER], cmdArgs[WEBSITE], cmdArgs[VDIR],"default.aspx", _webConnectionString);
						InstallDBComponents(cmdArgs[DBFILESDIR], cmdArgs[DB_SERVER], cmdArgs[DB_NAME], cmdArgs[SQL_ADMIN_USER], cmdArgs[SQL_ADMIN_PWD],cmdArgs[DB_OWNER_LOGIN], cmdArgs[DB_OWNER_PWD]);
						break;

					case "copy_only":
						CopyOnly(cmdArgs[WEBFILESDIR],_copyTargetDir);
						break;
						
					default :
			            throw new ApplicationException("Expected WEB/DB/FULL/COPY_ONLY for INSTALL_OPTION");
				}
				Utils.Log("Setup Completed!");
			}
			catch(Exception e)
			{
				Utils.Log(e);	
				throw e;
			}
		}

		void InstallDBComponents(string dbFilesSourcePath, string dbServer, string dbName, string saUser, string saPwd, string dbOwnerLogin, string  dbOwnerPwd)
		{
			string[] files = null;
			ArrayList fileNames = new ArrayList();
			// Script names come from the settings DBScripts_1 to DBScripts_9, each checked on its
			// own, so gaps are allowed and the number sets the order. For example, setting
			// DBScripts_1 and DBScripts_3 gives two scripts in that order, and empty or missing
			// entries are skipped.
			for(int i=1;i<10;i++)
			{
				string value = _variables[string.Format("DBScripts_{0}",i)];
				if(value != null && value.Trim()!= "")
					fileNames.Add(value);
			}
			files = (string[]) fileNames.ToArray(typeof(string));
			
			string[] fileName = new String[files.Length];
			try
			{
				Utils.Log(string.Format("Start Installing Database: {0}.{1} ...", dbServer, dbName));
				for(int i=0;i<files.Length;i++)
				{
					// Each script is copied beside the original under a GUID-prefixed name, so its
					// placeholders can be replaced without altering the source script.
					fileName[i] =  Guid.NewGuid().ToString() + files[i];
					string source = Path.Combine(dbFilesSourcePath,files[i]);
					string target = Path.Combine(dbFilesSourcePath,fileName[i]);
					
					File.Copy(source,target,true);
					
					// The database name, owner login and owner password placeholders are replaced
					// in the copy; if a placeholder is absent, the file is left unchanged.
					UpdateFile(target,"~~##PRTLStarterKitDB##~~",dbName);					
					UpdateFile(target,"~~##PRTLStarterKitUser##~~",dbOwnerLogin);
					UpdateFile(target,"~~##PRTLUserPWD##~~",dbOwnerPwd);
				}
				// All copies are prepared before any script runs. They then run in order through
				// SQLSetup.RunSql against master with the admin credentials, and RunSql splits
				// each script on GO lines.
				foreach(string file in fileName)
				{
					Utils.Log("Executing SQL Script: " + file);					
					string sql = SQLSetup.GetSql(Path.Combine(dbFilesSourcePath,file));
					SQLSetup.RunSql(sql,dbServer,saUser,saPwd);
				}
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
			finally 
			{
				// The temporary copies are removed whether or not the scripts succeeded; delete
				// errors are ignored so the original exception still propagates.
				try
				{
					foreach(string file in fileName)
						File.Delete(Path.Combine(dbFilesSourcePath,file));
				}
				catch 
				{					
				}
			}
		}

		void CopyOnly(string webFilesSourcePath, string copyTarget)
		{
			string miscPath = Path.Combine(_programFile.DirectoryName,_miscFolderName);			
			
			try
			{					
				CopyFilesAndCreateDirs(webFilesSourcePath, miscPath, copyTarget);
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
			finally
			{
				// After copying, the temporary share is removed, but only if one was created for a
				// remote install.
				if(Utils.shareCreated)
					Utils.DeleteShare(_variables[IIS_SERVER], _tempShareName);
			}
		}

		void InstallWebComponents(string webFilesSourcePath, string copyTarget, string webTargetPath, string iisServer, string site, string vdir, string defaultPage ,string webDBString)
		{
			try
			{
				Utils.Log("Start Installing Web Components ...");
				string machinePath = @"IIS://{0}/W3SVC";
				string miscPath = Path.Combine(_programFile.DirectoryName,_miscFolderName);			
				// Fills the {0} placeholder added in CreateVariables with a new GUID; after this
				// call no placeholder is left to fill.
				_registrykeyLocation = String.Format(_registrykeyLocation, Guid.NewGuid().ToString());
				
				Utils.VerifyIIS(iisServer);

				// Files go to copyTarget, possibly through the share, while the virtual directory
				// created below points to webTargetPath, the same folder as the IIS server sees
				// it.
				CopyFilesAndCreateDirs(webFilesSourcePath, miscPath, copyTarget );

				//Updated Web.config file
				UpdateWebConfig(copyTarget, miscPath, _webConnectionString, _variables[ASP_IMPERSONATE_ID], _variables[ASP_IMPERSONATE_PWD],vdir);
								
				//Modify EditHtml.aspx for Validate Request = false
				UpdateEditHtmlPage(iisServer, copyTarget);
			
				Utils.Log(string.Format("Creating Virtual Directory: {0}, on {1}",vdir,iisServer));
				
				machinePath = string.Format(machinePath, iisServer);
				//Create Virtual Directory and point to the web target path
				Utils.CreateWebSite(machinePath, site, vdir, "IIsWebVirtualDir", defaultPage, webTargetPath, 5);

				// Runs after the virtual directory exists, because it adds a metabase entry
				// beneath it.
				SetPortalCfgProps(iisServer, machinePath, site, vdir, webTargetPath, _variables[ASP_IMPERSONATE_ID]);

			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
			finally 
			{
				// Any webcopy.config left in the target is deleted and the share is removed even
				// when an earlier step failed.
				Utils.DeleteFiles(copyTarget,"webcopy.config");				
				if(Utils.shareCreated)
					Utils.DeleteShare(iisServer, _tempShareName);
			}
		}

		void SetPortalCfgProps(string machineName, string iisObjectPath, string site, string vdir, string webTargetPath, string impersonationID)
		{
			DirectoryEntry entry = null;
			string lroot = String.Empty;
			try
			{	
				// Adds a PortalCfg.xml file entry under the virtual directory; if adding fails,
				// the catch opens the entry at that path instead.
				lroot = Utils.FindVDirPath(iisObjectPath,site);
                DirectoryEntry de = new DirectoryEntry(lroot + "/" + vdir);
                entry = de.Children.Add("PortalCfg.xml", "IIsWebFile");
                entry.CommitChanges(); 
			}
			catch
			{
				entry = new DirectoryEntry(lroot + "/" +  vdir + "/PortalCfg.xml");
			}

			// Turns off IIS read and write access for PortalCfg.xml through its metabase
			// properties, so the web server does not serve it or accept writes to it.
			try
			{

				//turn off read and write access
                entry.Properties["AccessRead"][0] = false;
                entry.Properties["AccessWrite"][0] = false;
				entry.CommitChanges();
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
			finally
			{
				entry.Close();
			}

			string accountName = string.Empty;
			// With no impersonation identity, the account comes from Utils.GetASPApplicationID for
			// the site; quotes are stripped because the name is wrapped in quotes in the cacls
			// arguments.
			if(impersonationID == string.Empty)
				accountName = Utils.GetASPApplicationID(machineName, site);
			else
				accountName = impersonationID;

			if(accountName != null)
				accountName = accountName.Replace("\"", "");
			
			string cacls = "cacls.exe ";
			// For example, webTargetPath D:\Web\PortalCSVS and account MACHINE\acct give
			// "D:\Web\PortalCSVS\PortalCfg.xml" /E /G "MACHINE\acct":F. That edits the existing
			// ACL to grant full control, and the command runs on the IIS server through
			// Utils.Execute.
			string param = @"""" + Path.Combine(webTargetPath,"PortalCfg.xml") + @""" /E /G """ +accountName + @""":F";

			try
			{
				Utils.Execute(cacls + param, machineName, 0, false);
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}

        void UpdateEditHtmlPage(string server, string websourcepath)
        {
            Utils.Log("Updating EditHtml.aspx...");
            string filepath = Path.Combine(websourcepath, @"DesktopModules\EditHtml.aspx");            
            System.Version newVersion = new Version(1,1,4322);
            string filecontents = null;
            try
            {
                try
                {
                    // If Utils.VerifyNETFramework or any later step in this block throws, the
                    // catch below strips the validateRequest attribute instead.
                    Utils.VerifyNETFramework(server, newVersion);
                                    
                    // Sets any existing validateRequest attribute to false, whatever its spacing
                    // or case.
                    UpdateFile(filepath, @"validateRequest\s*=\s*""\s*(false|true)\s*""", "validateRequest=\"false\"",
                    RegexOptions.IgnoreCase);
                    
                    using(StreamReader sr = new StreamReader(filepath))
                    {
                        filecontents=sr.ReadToEnd();
                        sr.Close();
                    }
                    
                    int index = filecontents.IndexOf("validateRequest");

                    // When the page has no such attribute, one is added to the Page directive; the
                    // plain replace changes every occurrence of "<%@ Page" in the file.
                    if(index==-1)
                        UpdateFile(filepath,@"<%@ Page",@"<%@ Page validateRequest=""false"" ");
                }
                catch
                {
                    //catch the exception if it's machine that doesnt have .NET version 1.1.xxxx installed
                    UpdateFile(filepath, @"validateRequest\s*=\s*""\s*(false|true)\s*""", "",
                    RegexOptions.IgnoreCase);
                }
            }
            catch(Exception e)
            {
                Utils.Log(e);	
                throw e;
            }
        }

		void UpdateWebConfig(string websourcepath, string miscpath, string conString, string id, string pwd, string vdir)
		{
			Utils.Log("Updating web.config...");
			string webconfig = "webcopy.config";
			string connectionValueToken = "~~##PRTLConString##~~";
			string impersonationStringToken = "~~##PRTLImpersonation##~~";
			string virtualDirToken = "~~##PRTLvDir##~~";
			string validateReqToken = "~~##PRTLValidateReq##~~";
			string codeLangToken = "~~##PRTLCodeLang##~~";

			// The connection string is XML-escaped because it goes inside an attribute value; for
			// example, a password containing & becomes &amp;.
			string conString1 = "add key=\"ConnectionString\" value=\""+ SecurityElement.Escape(conString) + "\"";
			string impersonationString = @"identity impersonate=""true"" userName=""{0}"" password=""{1}""";
			
			try
			{
				// Web.config is always rebuilt from the Misc template, overwriting any existing
				// one, before its placeholders are replaced.
				File.Copy(Path.Combine(miscpath,webconfig),Path.Combine(websourcepath,"Web.config"),true);

				UpdateFile(Path.Combine(websourcepath, "Web.config"),connectionValueToken, conString1);

                // A null or empty id writes impersonate="false"; otherwise the id and password are
                // escaped into the identity element.
                if (id == null || id == string.Empty)
                    impersonationString = @"identity impersonate=""false""";
                else
                    impersonationString = string.Format(impersonationString, SecurityElement.Escape(id), SecurityElement.Escape(pwd));

				UpdateFile(Path.Combine(websourcepath,"Web.config"), impersonationStringToken, impersonationString);
				UpdateFile(Path.Combine(websourcepath,"Web.config"), virtualDirToken, vdir);
            

                System.Version newVersion = new Version(1,1,4322);
                // The pages element with validateRequest is written only when the framework check
                // passes; otherwise the placeholder is removed.
                try
                {
                    Utils.VerifyNETFramework(_variables[IIS_SERVER], newVersion);
                    UpdateFile(Path.Combine(websourcepath,"Web.config"), validateReqToken, "<pages validateRequest=\"true\" />");
                }
                catch
                {
				    //comment the validatereq element from the web.config in casse of lower .NET framework
				    UpdateFile(Path.Combine(websourcepath,"Web.config"), validateReqToken, "");
                }
				


                //if VJ# then add defaultLanguage
				if(_variables[APP_CODE]=="JSharp")
					UpdateFile(Path.Combine(websourcepath,"Web.config"), codeLangToken, "defaultLanguage=\"VJ#\"");
				else
					UpdateFile(Path.Combine(websourcepath,"Web.config"), codeLangToken, "");
			}
			catch(Exception e)
			{
				Utils.Log(e);	
				throw e;
			}
		}


		void EncryptConnectionString(string sqlCon, string registryPath, string machineName)
		{
			Utils.Log("Encrypting Connection String ...");			
			// The tool is run from _webdir, the IIS-side path, with the registry key and the
			// connection string each passed in quotes.
			string exePath = Path.Combine(_webdir,@"aspnet_setreg.exe");
			string param = " -k:\"" + registryPath + "\" -c:\"" + sqlCon + "\"";

			try
			{
				Utils.Execute(exePath + param, machineName, 0, false);
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}

		void GrantASPNETConnString(string machineName, string registryPath)
		{
			Utils.Log("Executing subinacl.exe ...");
			string exePath = Path.Combine(_webdir,@"subinacl.exe");
			string perm = @" /noverbose /subkeyreg """+ registryPath + @""" /perm";			
			string paramAdmin = @" /noverbose /subkeyreg """ + registryPath + @""" /grant=Administrators=F";
			string paramAspNet = @" /noverbose /subkeyreg """ + registryPath + @""" /grant=ASPNET=R";
			string paramNetService = @" /noverbose /subkeyreg """ + registryPath + @""" /grant=""NETWORK SERVICE""=R";

			try
			{
				// Grants read on the registry key to ASPNET and then to NETWORK SERVICE, each
				// through Utils.Execute on the given machine.
				Utils.Execute(exePath + paramAspNet, machineName, 0, false);
			
				Utils.Execute(exePath + paramNetService, machineName, 0, false);
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}

		void CopyFilesAndCreateDirs(string websourcePath, string miscPath, string targetPath)
		{
			try
			{
				//Copy website files
				
				Utils.Log(string.Format("Copying web files from {0} to {1}", websourcePath, targetPath));
				// Copies every file matching *.* from the web source into the target through
				// Utils.DeepCopy.
				Utils.DeepCopy(websourcePath, targetPath, "*.*");				
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}
	
	
		void ConfigureAspx(string machine, string website, string vdir,string webDBString)
		{
			
			DirectoryEntry site = Utils.LocateWebsite(machine, website , vdir);

			// The virtual directory's Path metabase property gives the folder where web.config is
			// found.
			string webPath=(string)site.Properties["Path"][0];
			string webConfigPath = Path.Combine(webPath,"web.config");

			System.Management.PutOptions myPutOptions=new System.Management.PutOptions();
			myPutOptions.Type = System.Management.PutType.UpdateOrCreate;
			
			try
			{
				Utils.Log(string.Format("Modifying web.config for {0} on {1}", vdir,machine));
				ManagementPath mPath = new ManagementPath();
				mPath.Path = string.Format(@"\\{0}\root\NetFrameworkV1",machine);
				// ManagementPath.DefaultPath is static, so this changes the default for every
				// management object created afterwards in the process, not just the one below.
				ManagementPath.DefaultPath = mPath;

				ManagementClass appsettings = new ManagementClass("appsettings");
				string fileURI;
				fileURI = string.Format("file://" + Utils.FixPath(webConfigPath));

				System.Management.ManagementObject setting = appsettings.CreateInstance();
				// With UpdateOrCreate, Put adds the ConnectionString appsetting to the web.config
				// named by the file URI, or updates it if it is already there.
				setting["Directive"] = 0;
				setting["key"] = "ConnectionString";
				setting["Selector"] = fileURI;
				setting["value"] = webDBString;
				setting.Put(myPutOptions);
				setting.Dispose();
			}	
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}
	
		
		void UpdateFile(string filename, string oldValue, string newValue)
		{
			try
			{
				string fileContents = null;
				//read the contents of the file before modification
				using(StreamReader sr = new StreamReader(filename))
				{
					fileContents=sr.ReadToEnd();
					sr.Close();
				}//streamreader

				// Replace swaps every occurrence, not just the first; when the text is absent, the
				// file is not rewritten and no error is raised.
				int index = fileContents.IndexOf(oldValue);
				if(index!=-1)
				{
					fileContents = fileContents.Replace(oldValue, newValue);
					// FileMode.Create truncates the file before the new contents are written.
					StreamWriter sw = new StreamWriter(File.Open(filename, FileMode.Create));
					sw.Write(fileContents);
					sw.Flush();
					sw.Close();
				}
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}

		void UpdateFile(string filePath, string regexExpression, string replaceWith, RegexOptions regXOptions)
		{
			try
			{
				StreamReader sr = new StreamReader(filePath);
				string fileContents = sr.ReadToEnd();
				sr.Close();

				// Unlike the plain overload, this one rewrites the file even when nothing matched,
				// and it swallows any exception, so callers carry on.
				Regex rx = new Regex(regexExpression, regXOptions);
				string newFileContents = rx.Replace(fileContents, replaceWith);

				StreamWriter sw = new StreamWriter(filePath, false);
				sw.Write(newFileContents);
				sw.Close();
			}
			catch
			{

			}

		}

		void CreateImpersonationUser(string targetServer, string userLogin, string userPwd)
		{
			Utils.Log("Creating Impersonation User Account ...");
			string exePath = Path.Combine(_webdir,@"ntrights.exe");
			// A shared command prefix; each right name is appended to it to form one command per
			// right.
			string param1 = " -u " + userLogin + " -m \\" + targetServer + " +r ";
			
			string networkLogonRight = "SeNetworkLogonRight";
			string batchLogonRight = "SeBatchLogonRight";
			string serviceLogonRight = "SeServiceLogonRight";
			string denyInteractiveLogonRight = "SeDenyInteractiveLogonRight";
						
			try
			{
				// The account is created first and the four rights are then applied one after
				// another, so the first failing call stops the rest.
				Utils.CreateLocalUserAccount(targetServer, userLogin, userPwd);
				
				Utils.Execute(exePath + param1 + networkLogonRight, targetServer, 0, false);
				
				Utils.Execute(exePath + param1 + batchLogonRight, targetServer, 0, false);
			
				Utils.Execute(exePath + param1 + serviceLogonRight, targetServer, 0, false);
			
				Utils.Execute(exePath + param1 + denyInteractiveLogonRight, targetServer, 0, false);
				
			}
			catch(Exception e)
			{
				Utils.Log(e);
				throw e;
			}
		}
	}
}
