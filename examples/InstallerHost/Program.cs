/*
 * Example host for the installer's custom action. It makes the calls an installer makes:
 * "install" runs Install and then Commit with one saved state (Rollback when Install throws), and
 * "uninstall" runs Uninstall. The /NAME=value arguments become Context.Parameters, as
 * CustomActionData does. Before Install it creates the HKLM subkey named by /REGISTRY_KEY, as the
 * installer's own registry entries do. The saved state is kept in InstallerActions.InstallState in
 * the current directory from install to uninstall.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Microsoft.Win32;

namespace InstallerHost{
	class Program{
		private const string STATE_FILE = "InstallerActions.InstallState";

		static int Main(string[] args){
			InstallerActions.InstallerActions ia = new InstallerActions.InstallerActions();
			ia.Context = new InstallContext();
			// "/NAME=value" sets NAME; "/NAME=" sets it to an empty string.
			for(int i = 1; i < args.Length; i++){
				int iEquals = args[i].IndexOf('=');
				ia.Context.Parameters[args[i].Substring(1, iEquals - 1)] = args[i].Substring(iEquals + 1);
			}
			BinaryFormatter bf = new BinaryFormatter();
			Hashtable savedState = new Hashtable();
			try{
				if(args[0] == "install"){
					if(!string.IsNullOrEmpty(ia.Context.Parameters["REGISTRY_KEY"]))
						Registry.LocalMachine.CreateSubKey(ia.Context.Parameters["REGISTRY_KEY"]).Close();
					Console.WriteLine("Install");
					try{
						ia.Install(savedState);
					}
					catch{
						Console.WriteLine("Rollback");
						ia.Rollback(savedState);
						throw;
					}
					// Kept before Commit, as an installer keeps it at the end of Install.
					using(FileStream fs = File.Create(STATE_FILE))
						bf.Serialize(fs, savedState);
					Console.WriteLine("Commit");
					ia.Commit(savedState);
				}
				else{
					using(FileStream fs = File.OpenRead(STATE_FILE))
						savedState = (Hashtable)bf.Deserialize(fs);
					Console.WriteLine("Uninstall");
					ia.Uninstall(savedState);
				}
			}
			catch(Exception e){
				Console.WriteLine(e.Message);
				return 1;
			}
			Console.WriteLine("Done");
			return 0;
		}
	}
}
