/*
 * Drives the install, commit, rollback and uninstall phases of the portal setup. Every phase first
 * calls SetupLocalVariables, which reads the application and database names from setup.ini and
 * builds the script paths that the later steps use. Install stores the user's choices in
 * savedState. Unless copy-only was chosen, it then runs the database scripts through the SelectDB
 * dialog and creates the IIS virtual directory. Commit rewrites tokens in the readme, shortcut,
 * web.config and project files. Rollback and Uninstall read savedState back to drop the database,
 * remove the virtual directory and delete the registry key.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.Win32;
using CMRC;

namespace InstallerActions{

	/// <summary>
	/// RunInstallerAttribute(true) lets installer tooling find this class and run it as a custom
	/// action.
	/// </summary>
	[RunInstallerAttribute(true)]
	public class InstallerActions : Installer{

		//		*****  THIS IS AN EXAMPLE OF A CUSTOM INSTALLER  *****
		//		STEP 1 MODIFY THE BELOW CONSTANTS AS NEEDED
		private const string WEB_CONFIG_INSTANCE_TOKEN = "localhost";
		/// <summary>
		/// Token in the readme and the shortcut that Commit replaces with the application name.
		/// </summary>
		private const string APPLICATION_NAME_TOKEN = "%APPLICATION_NAME%";
		/// <summary>
		/// IIS metabase path of the first web site's root; the virtual directory is created under
		/// it.
		/// </summary>
		private const string IIS_ROOT = "IIS://localhost/W3SVC/1/Root";
		private const string IIS_CLASSNAME = "IIsWebVirtualDir";
		/// <summary>
		/// The flag values add up: Install passes anonymous (1) plus NT (4), which is 5.
		/// </summary>
		private const int IIS_AUTHENTICATION_ANONYMOUS = 1;
		private const int IIS_AUTHENTICATION_BASIC = 2;
		private const int IIS_AUTHENTICATION_NT = 4;
		/// <summary>
		/// Keys for Context.Parameters; several are also copied into savedState so that later
		/// phases can read them back.
		/// </summary>
		private const string KEY_PATH = "PATH";
		private const string KEY_IS_SQL_LOCAL = "IS_SQL_LOCAL";
		private const string KEY_DB_INSTANCE = "DB_INSTANCE";
		private const string KEY_PRODUCT_NAME = "PRODUCT_NAME";
		private const string COPY_ONLY = "COPY_ONLY";
		private const string INSTALL_VDIR = "INSTALL_VDIR"; 
		private const string NET1_1 = "NET1_1";
		/// <summary>
		/// The REPAIR_ parameters come with a repair run; a non-empty REPAIR_IS_SQL_LOCAL switches
		/// Install to the repair branch.
		/// </summary>
		private const string KEY_REGISTRY_IS_SQL_LOCAL = "REPAIR_IS_SQL_LOCAL";
		private const string REPAIR_COPY_ONLY = "REPAIR_COPY_ONLY";
		private const string REPAIR_DB_INSTANCE = "REPAIR_DB_INSTANCE";
		private const string REPAIR_INSTALL_VDIR = "REPAIR_INSTALL_VDIR";
		private const string REPAIR_PATH = "REPAIR_PATH";
		private const string KEY_REGISTRY_KEY = "REGISTRY_KEY";
		private const string SHORTCUT_NAME = "Shortcut to Documentation.url";


		/// <summary>
		/// Set again by SetupLocalVariables in every phase; it is not kept in savedState.
		/// </summary>
		private string strApplicationName;
		private string strDBDropScript ;
		private string strDBGrantScript ;
		/// <summary>
		/// Script paths in run order: drop, create, grant, load data. SelectDB runs them one after
		/// another, so the drop script always runs before the create script.
		/// </summary>
		private string[] strDBScriptArray ;


		/// <summary>
		/// Parses setup.ini as exactly two comma-separated values, the application name and then
		/// the database name. For example, "Portal,PortalDB" gives the name Portal and scripts such
		/// as Setup\PortalDB_CreateDB.sql. Any other count, a missing file or a read error leaves a
		/// name empty, and the method then throws, which stops the calling phase.
		/// </summary>
		private void SetupLocalVariables(){

			StreamReader myFile = null;
			strApplicationName = "";
			string strDBName = "";
			try{
				// Read the setup.ini file
				myFile = File.OpenText(Path.Combine(Context.Parameters[KEY_PATH], "Setup\\setup.ini"));
				string strFileText = myFile.ReadToEnd(); 
				char[] delimiters = new Char[] {','};
				string[] strArray = strFileText.Split(delimiters);

				if (strArray.Length == 2){
					strApplicationName = strArray[0];
					strDBName = strArray[1];	
				}
			}
			catch{}
			finally {try{myFile.Close();}catch{}}

			// Reached with empty names when the file was missing, unreadable or did not split into
			// two parts.
			if(strApplicationName == "" || strDBName == "")
				throw new Exception("El archivo setup.ini falta o está dañado. Vuelva a cargarlo e instálelo de nuevo.");

			string strDBCreateScript = Path.Combine(Context.Parameters[KEY_PATH], "Setup\\" + strDBName + "_CreateDB.sql");
			string strDBCreateTableScriptsScript = Path.Combine(Context.Parameters[KEY_PATH], "Setup\\" + strDBName + "_LoadData.sql");  // should be LoadData.sql

			strDBGrantScript = Path.Combine(Context.Parameters[KEY_PATH], "Setup\\" + strDBName + "_GrantPermissions_ForLocal.sql");
			strDBDropScript = Path.Combine(Context.Parameters[KEY_PATH], "Setup\\" + strDBName + "_DropDB.sql");

			strDBScriptArray = new string[]{strDBDropScript	,strDBCreateScript	,strDBGrantScript	,strDBCreateTableScriptsScript };
		}

		/// <summary>
		/// Fills savedState, which the installer hands back to Commit, Rollback and Uninstall, and
		/// then does the database and IIS work.
		/// </summary>
		public override void Install(IDictionary savedState){
			SetupLocalVariables();

			base.Install(savedState);

			// Get install paramters
			if(Context.Parameters[KEY_REGISTRY_IS_SQL_LOCAL] == ""){
				// On a fresh install the values come from the setup parameters. COPY_ONLY becomes
				// "True" for any non-empty value, and INSTALL_VDIR becomes "False" only for 0, so
				// "1" gives "True". int.Parse throws on a non-numeric value.
				savedState.Add(KEY_IS_SQL_LOCAL,Context.Parameters[KEY_IS_SQL_LOCAL]); 
				savedState.Add(COPY_ONLY, ( Context.Parameters[COPY_ONLY].ToString() == string.Empty ? "False" : "True" ));
				savedState.Add(INSTALL_VDIR, ( int.Parse(Context.Parameters[INSTALL_VDIR]) == 0 ? "False" : "True"));
			}
			else{
				// Repair Option was selected, so read the existing values from the registry
				// and write appropriate information to the savedState object.
				savedState.Add(KEY_IS_SQL_LOCAL, Context.Parameters[KEY_REGISTRY_IS_SQL_LOCAL]);
				savedState.Add(COPY_ONLY, ( Context.Parameters[REPAIR_COPY_ONLY].ToString() == string.Empty ? "False" : "True" ));
				savedState.Add(INSTALL_VDIR, ( int.Parse(Context.Parameters[REPAIR_INSTALL_VDIR]) == 0 ? "False" : "True"));
				savedState.Add(KEY_DB_INSTANCE, Context.Parameters[REPAIR_DB_INSTANCE].ToString());

				// Writes the repair values under the HKLM subkey named by REGISTRY_KEY, the same
				// key that RemoveRegistryKey deletes on uninstall.
				RegistryKey rk = Registry.LocalMachine;
				rk = rk.OpenSubKey(Context.Parameters[KEY_REGISTRY_KEY],true);
				rk.SetValue(KEY_IS_SQL_LOCAL , Context.Parameters[KEY_REGISTRY_IS_SQL_LOCAL]);
				rk.SetValue(COPY_ONLY , Context.Parameters[REPAIR_COPY_ONLY]);
				rk.SetValue(INSTALL_VDIR , Context.Parameters[REPAIR_INSTALL_VDIR]);
				rk.SetValue(KEY_DB_INSTANCE , Context.Parameters[REPAIR_DB_INSTANCE]);
				rk.Close();


			}
			// Stored in both branches; RemoveRegistryKey reads REGISTRY_KEY and Commit reads
			// NET1_1.
			savedState.Add(KEY_REGISTRY_KEY, Context.Parameters[KEY_REGISTRY_KEY]);
			savedState.Add(KEY_PATH , Context.Parameters[KEY_PATH]);
			savedState.Add(NET1_1, Context.Parameters[NET1_1]);

			// Copy-only installs skip the grant-script edit, the database scripts and the virtual
			// directory.
			if(!bool.Parse(savedState[COPY_ONLY].ToString())){
				// Prime Grant Permission script file based on VDIR/NonVDIR option.
				if(bool.Parse(savedState[INSTALL_VDIR].ToString()))
					UpdateFile(strDBGrantScript, "ID_TOKEN", Utils.GetASPApplicationID(Environment.GetEnvironmentVariable("COMPUTERNAME"),"Default Web Site"));
				else
					UpdateFile(strDBGrantScript, "ID_TOKEN", Environment.GetEnvironmentVariable("USERDOMAIN") + "\\" + Environment.GetEnvironmentVariable("USERNAME"));


				// Shows the SelectDB dialog when SQL is local; a cancel or a script error throws
				// here, which makes the installer roll back.
				InstallDatabases(savedState);

				// The virtual directory gets default.aspx as its default page and AuthFlags 5.
				if(bool.Parse(savedState[INSTALL_VDIR].ToString()))
					InstallVirtualDirectory(IIS_ROOT, strApplicationName, IIS_CLASSNAME, "default.aspx", IIS_AUTHENTICATION_ANONYMOUS | IIS_AUTHENTICATION_NT, bool.Parse(savedState[INSTALL_VDIR].ToString()));
			}
		}

		/// <summary>
		/// SetupLocalVariables runs first so that strApplicationName and strDBDropScript are set
		/// before UninstallEverything uses them.
		/// </summary>
		public override void Rollback(IDictionary savedState){			
			SetupLocalVariables();
								
			base.Rollback(savedState);
			UninstallEverything(savedState);
		}

		/// <summary>
		/// Rewrites tokens in the copied files. These edits also run on copy-only installs, while
		/// the EditHtml change and opening the readme do not.
		/// </summary>
		public override void Commit(IDictionary savedState){
			SetupLocalVariables();

			base.Commit(savedState);

			string strIndexFile = Path.Combine(Context.Parameters[KEY_PATH], "Setup\\readme.htm");
			UpdateFile(strIndexFile,   APPLICATION_NAME_TOKEN, strApplicationName);
			UpdateFile(Path.Combine(Context.Parameters[KEY_PATH], "Setup\\" + SHORTCUT_NAME),   APPLICATION_NAME_TOKEN, "http://localhost/" + strApplicationName);
			UpdateProjFiles();			

			// %APP_PATH_TO_REPLACE% becomes the root-relative path, for example /Portal.
			string strWebConfig = Path.Combine(Context.Parameters[KEY_PATH], strApplicationName + "\\web.config");
			UpdateFile(strWebConfig,   "%APP_PATH_TO_REPLACE%", "/" + strApplicationName);            

			if(!bool.Parse(savedState[COPY_ONLY].ToString())){
				// If the installation is on 1.1, update the EditHtml.aspx page to inlcude validateRequest="false".
				if( savedState[NET1_1].ToString() != ""){
					string strEditHtmlAspx = Path.Combine(Context.Parameters[KEY_PATH], strApplicationName + "\\DesktopModules\\EditHtml.aspx");
					UpdateFile(strEditHtmlAspx, "<%@ Page", "<%@ Page validateRequest=\"false\" ");
				}

				// Opens readme.htm through the shell, so its default handler shows it.
				Process.Start(strIndexFile);
			}
		}

		/// <summary>
		/// This function obfuscates the solution file, csproj, and readme file first by removing
		/// any source-safe references in these files, and then by replacing the 
		/// title of the application in these files.
		/// </summary>
		private void UpdateProjFiles(){
			// Keeps the last .csproj, .vbproj or .vjsproj file found in the web folder. If there
			// is none, projFile stays empty and UpdateFile changes nothing, because it ignores the
			// open error.
			string projFile = string.Empty;
			DirectoryInfo webDir = new DirectoryInfo(Path.Combine(Context.Parameters[KEY_PATH], strApplicationName));
			foreach(FileInfo fInfo in webDir.GetFiles()){
				if(	fInfo.Extension == ".csproj" ||
					fInfo.Extension == ".vbproj" ||
					fInfo.Extension == ".vjsproj")
					projFile = fInfo.FullName;
			}

			// remove Scc section
			UpdateFile(projFile, @"Scc.*\n", "");
			// remove FileCodeBehind files
			UpdateFile(projFile, @"<File\s*RelPath\s=\s""colorizer.\w{3,3}.+?/>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
	
			// Same scan at the top of PATH; the last .sln file found is the one rewritten.
			string solutionFile = string.Empty;
			webDir = new DirectoryInfo(Context.Parameters[KEY_PATH]);
			foreach(FileInfo fInfo in webDir.GetFiles()){
				if(	fInfo.Extension == ".sln")
					solutionFile = fInfo.FullName;

			}
			// Replace the web name with the application name
			// ("[^""\s/\.]*" means find the string "csharp" and all of the chars until whitespace, "/", or "."
			UpdateFile(solutionFile, strApplicationName + @"[^""\s/\.]*", strApplicationName, RegexOptions.Singleline | RegexOptions.IgnoreCase);
            
			// get rid of cpp sourcecodecontrol section
			UpdateFile(solutionFile, @"GlobalSection\(SourceCodeControl\).+?EndGlobalSection", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);

		}

		/// <summary>
		/// This function searches for and replaces a regular expression string inside a 
		/// text file.  It uses the <see cref="System.Text.RegularExpressions.Regex"/> class
		/// to perform a regular expression Replace on the entire file text.
		/// </summary>
		/// <param name="filePath">The UNC path and file name of the file.</param>
		/// <param name="regexExpression">The regular expression to search for in the file.</param>
		/// <param name="replaceWith">The string to replace occurrences of the 
		/// regular expression with.</param>
		/// <param name="regXOptions"><see cref="System.Text.RegularExpressions.RegexOptions"/> to set 
		/// expression options for the regular expression.</param>
		public void UpdateFile(string filePath, string regexExpression, string replaceWith, RegexOptions regXOptions){

			// Reads the whole file, replaces every match and writes the text back over it. A
			// missing file or a bad pattern is ignored and the file is left as it was. replaceWith
			// is a regex substitution, so a $ in it is read as a group reference, and a literal
			// token such as "localhost" matches anywhere in the text.
			try{
				StreamReader myFile = new StreamReader(filePath);
				string strFileText = myFile.ReadToEnd(); 
				myFile.Close();
				Regex regX = new Regex(regexExpression,regXOptions);
				string strNewFileText = regX.Replace(strFileText, replaceWith);
				// false means the file is overwritten, not appended to.
				StreamWriter outFile = new StreamWriter(filePath, false);
				outFile.Write(strNewFileText);
				outFile.Close();
			}
			catch{}
		}

		/// <summary>
		/// This function searches for and replaces a regular expression string inside a 
		/// text file.  It uses the <see cref="System.Text.RegularExpressions.Regex"/> class
		/// to perform a regular expression Replace on the entire file text.
		/// </summary>
		/// <param name="filePath">The UNC path and file name of the file.</param>
		/// <param name="regexExpression">The regular expression to search for in the file.</param>
		/// <param name="replaceWith">The string to replace occurrences of the 
		/// regular expression with.</param>
		public void UpdateFile(string filePath, string regexExpression, string replaceWith){
			// Plain tokens such as "ID_TOKEN" run with no options, so matching is case-sensitive.
			UpdateFile(filePath, regexExpression, replaceWith, RegexOptions.None);
		}
			
		/// <summary>
		/// Same order as Rollback: the names are rebuilt from setup.ini, then UninstallEverything
		/// removes what Install made.
		/// </summary>
		public override void Uninstall(IDictionary savedState){
			SetupLocalVariables();

			base.Uninstall(savedState);

			UninstallEverything(savedState);
		}

		/// <summary>
		/// Each step has its own try, so a failed database drop does not stop the removal of the
		/// virtual directory or the registry key.
		/// </summary>
		private void UninstallEverything(IDictionary savedState){
			try{UninstallDatabases(savedState);}catch{}
			try{
				// The virtual directory is removed on every install that was not copy-only,
				// whatever INSTALL_VDIR was; a missing directory throws and is ignored.
				if(!bool.Parse(savedState[COPY_ONLY].ToString()))
					UninstallVirtualDirectory(IIS_ROOT, strApplicationName);
			}
			catch{}
			try{RemoveRegistryKey(savedState);}catch{}
		}

		/// <summary>
		/// Deletes the HKLM subkey stored under REGISTRY_KEY. DeleteSubKey throws if the key is
		/// absent or has subkeys, and UninstallEverything ignores that.
		/// </summary>
		private void RemoveRegistryKey(IDictionary savedState){
			RegistryKey rk = Registry.LocalMachine;
			rk.DeleteSubKey(savedState[KEY_REGISTRY_KEY].ToString());
			rk.Close();
		}

		private void RemoveResidualFiles(IDictionary savedState){
			DirectoryInfo parentPath = new DirectoryInfo(Context.Parameters[KEY_PATH]);
			parentPath.Delete(true);
		}

		/// <summary>
		/// Runs only when IS_SQL_LOCAL parses as True; the dialog gets the script list and runs the
		/// scripts itself.
		/// </summary>
		private void InstallDatabases(IDictionary savedState){
			if(bool.Parse(savedState[KEY_IS_SQL_LOCAL].ToString())){
				SelectDB f = new SelectDB();
				f.strDBScriptArray = strDBScriptArray;
				// TopMost keeps the dialog above the setup window.
				f.TopMost = true;
				DialogResult dr = f.ShowDialog();
				if(dr== DialogResult.Cancel)
					throw new Exception("Programa de instalación cancelado por el usuario. La instalación del Kit de inicio de ASP.NET se deshará ahora.");

				if(dr== DialogResult.Abort)
					throw new Exception("La instalación de la base de datos ha detectado un error. La instalación del Kit de inicio de ASP.NET se deshará ahora.");
				
				// The chosen instance, such as HOST\INST, replaces every "localhost" in
				// web.config, because WEB_CONFIG_INSTANCE_TOKEN is used as the pattern.
				string strInstance = f.strDBInstanceName;
				savedState[KEY_DB_INSTANCE] = strInstance;
				string strWebConfig = Path.Combine(Context.Parameters[KEY_PATH], strApplicationName + "\\web.config");
				UpdateFile(strWebConfig, WEB_CONFIG_INSTANCE_TOKEN, strInstance);

			}
		}

		/// <summary>
		/// Runs the drop script, read fresh from the Setup folder, against the instance saved in
		/// savedState.
		/// </summary>
		private void UninstallDatabases(IDictionary savedState){
			if(bool.Parse(savedState[KEY_IS_SQL_LOCAL].ToString())){
				string strInstance = Convert.ToString(savedState[KEY_DB_INSTANCE]);
				// Run Drop DB Script
				string strSQL =  SQLSetup.GetSql(strDBDropScript);
				SQLSetup.RunSql(strSQL, strInstance);
			}
		}


		/// <summary>
		/// Create an IIS virtual directory named vdir under the vroot virtual directory.
		/// </summary>
		/// <param name="vroot">Virtual directory root. i.e. Default Web Site</param>
		/// <param name="vdir">Virtual directory to create. i.e. FagQuestionAnswer</param>
		/// <param name="vclass">Virtual directory class.  i.e IIsWebDirectory</param>
		/// <param name="defPage">The default page name.  i.e. default.aspx</param>
		/// <param name="authentication">Authencation values.   1=anonymous 2=basic 4=nt</param>
		/// <param name="isVdir">True if we are installing ona virtual directory, false if we are on the local file system. </param>
		private void InstallVirtualDirectory(string vroot, string vdir, string vclass, string defPage, int authentication, bool isVdir){
			// Any existing IIsWebDirectory with this name is removed first. If Add then fails
			// because an entry still exists, that entry is bound and reused, and bSkipCreate keeps
			// AppCreate2 from running on it again.
			DirectoryEntry de = new DirectoryEntry(vroot);
			DirectoryEntry de0 = null;
			bool bSkipCreate = false;
			try{

				de0 = de.Children.Find(vdir, "IIsWebDirectory");
				de.Children.Remove(de0);
			}
			catch{}
			try{
				de0 = de.Children.Add(vdir, vclass);
			}
			catch{
				de0 = new DirectoryEntry(vroot + "/" + vdir);
				bSkipCreate = true;
			}
			de0.Properties["DefaultDoc"][0] = defPage;
			de0.Properties["DontLog"][0] = true;
			de0.Properties["EnableDefaultDoc"][0] = true;
			de0.Properties["EnableDirBrowsing"][0] = false;
			// PATH is joined without a separator, so it must end with a backslash; for example,
			// C:\Inst\ and Portal give C:\Inst\Portal.
			de0.Properties["Path"][0] = Context.Parameters[KEY_PATH] + vdir;
			// 5 here means anonymous plus NT.
			de0.Properties["AuthFlags"][0] = authentication;
			de0.Properties["AccessWrite"][0] = false;
			de0.Properties["AccessScript"][0] = true;
			// changing the value below so that '_vti_cnf' folder won't show up in search results.
			de0.Properties["ContentIndexed"][0] = false;
			de0.Properties["AspEnableParentPaths"][0] = false;


			if(!bSkipCreate) de0.Invoke("AppCreate2", 2);	    // inproc=0 or out-of-proc=1 or pooled=2
            
			// CommitChanges writes all the property settings above to the metabase in one step.
			de0.CommitChanges();

			// Set the PortalCfg.XML as NOT ACCESSIBLE.
			DirectoryEntry de1 = null;
			// Adds an IIsWebFile entry for PortalCfg.xml, or binds the existing one when Add
			// fails; read and write access over HTTP are then turned off.
			try{
				DirectoryEntry deParent1 = new DirectoryEntry(vroot + "/" + vdir);
				de1 = deParent1.Children.Add("PortalCfg.xml", "IIsWebFile");
				de1.CommitChanges();	
			}
			catch{
				de1 = new DirectoryEntry(vroot + "/" + vdir + "/PortalCfg.xml");
			}
			de1.Properties["AccessRead"][0] = false;
			de1.Properties["AccessWrite"][0] = false;
			de1.CommitChanges();	  

			de0.Close();
			de.Close();


			// The account given full control matches the ID_TOKEN choice in Install: the ASP.NET
			// ID for a virtual directory, otherwise the current user.
			string impersonateAccount = string.Empty;
			if(isVdir)
				impersonateAccount = Utils.GetASPApplicationID(Environment.MachineName);
			else 
				impersonateAccount = Environment.GetEnvironmentVariable("USERDOMAIN") + "\\" + Environment.GetEnvironmentVariable("USERNAME");

			// Grant write permission on PortalCfg.xml to the ASPNET Account
			ProcessStartInfo psi = new ProcessStartInfo();
			psi.FileName = "cacls.exe";
			psi.Arguments = "\"" + Context.Parameters[KEY_PATH] + vdir + "\\PortalCfg.xml\" /E /G \"" + impersonateAccount + "\":F";
			psi.UseShellExecute = false; 
			psi.RedirectStandardOutput = true;
			psi.RedirectStandardError = true;
			psi.CreateNoWindow = true;
			using(Process proc = Process.Start(psi)){
				proc.StandardOutput.ReadToEnd();
				proc.WaitForExit();
			}

		}

		/// <summary>
		/// Binds the entry under vroot and removes it from its parent; a missing entry throws to
		/// UninstallEverything, which ignores it.
		/// </summary>
		private void UninstallVirtualDirectory(string vroot, string vdir){
			DirectoryEntry de = new DirectoryEntry(vroot + "/" + vdir);
			DirectoryEntry deParent = de.Parent;
			deParent.Children.Remove(de);
			deParent.Close();
		}

	}

}
