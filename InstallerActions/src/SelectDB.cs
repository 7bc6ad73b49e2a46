/*
 * Modal dialog that lists the local SQL Server instances, tests a connection and runs the database
 * scripts on the chosen instance. The installer sets strDBScriptArray before ShowDialog and reads
 * strDBInstanceName after it. The result is OK on success, Abort when a script fails and Cancel
 * when the user quits.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace InstallerActions {
	public class SelectDB : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ComboBox lstInstances;
		private System.Windows.Forms.Button btnTestConnection;
		private System.Windows.Forms.Button btnInstall;
		private System.Windows.Forms.Button btnCancel;

		public string strDBInstanceName ;
		public string[] strDBScriptArray ;

		private System.ComponentModel.Container components = null;

		public SelectDB(){

			InitializeComponent();

			// Install stays disabled until a connection test passes.
			btnInstall.Enabled=false;
		}

		protected override void Dispose( bool disposing ){
			if( disposing ){
				if(components != null){
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(SelectDB));
			this.panel1 = new System.Windows.Forms.Panel();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lstInstances = new System.Windows.Forms.ComboBox();
			this.btnTestConnection = new System.Windows.Forms.Button();
			this.btnInstall = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.Color.White;
			this.panel1.Controls.AddRange(new System.Windows.Forms.Control[] {
																				 this.label1});
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(360, 56);
			this.panel1.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.label1.Location = new System.Drawing.Point(16, 16);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(328, 23);
			this.label1.TabIndex = 0;
			this.label1.Text = "Base de datos de Portal de ASP.NET";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 72);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(280, 40);
			this.label2.TabIndex = 1;
			this.label2.Text = "Seleccione la instancia de la base de datos local donde desea instalar la base de" +
				" datos de Portal:";
			// 
			// lstInstances
			// 
			this.lstInstances.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.lstInstances.Location = new System.Drawing.Point(16, 128);
			this.lstInstances.Name = "lstInstances";
			this.lstInstances.Size = new System.Drawing.Size(224, 21);
			this.lstInstances.TabIndex = 2;
			this.lstInstances.SelectedIndexChanged += new System.EventHandler(this.lstInstances_SelectedIndexChanged);
			// 
			// btnTestConnection
			// 
			this.btnTestConnection.Location = new System.Drawing.Point(16, 160);
			this.btnTestConnection.Name = "btnTestConnection";
			this.btnTestConnection.Size = new System.Drawing.Size(112, 23);
			this.btnTestConnection.TabIndex = 3;
			this.btnTestConnection.Text = "Probar conexión";
			this.btnTestConnection.Click += new System.EventHandler(this.btnTestConnection_Click);
			// 
			// btnInstall
			// 
			this.btnInstall.Location = new System.Drawing.Point(184, 224);
			this.btnInstall.Name = "btnInstall";
			this.btnInstall.TabIndex = 4;
			this.btnInstall.Text = "Instalar";
			this.btnInstall.Click += new System.EventHandler(this.btnInstall_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new System.Drawing.Point(272, 224);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.TabIndex = 5;
			this.btnCancel.Text = "Cancelar";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// SelectDB
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(360, 261);
			this.ControlBox = false;
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.btnCancel,
																		  this.btnInstall,
																		  this.btnTestConnection,
																		  this.lstInstances,
																		  this.label2,
																		  this.panel1});
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SelectDB";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Base de datos de Portal de ASP.NET ";
			this.Load += new System.EventHandler(this.SelectDB_Load);
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		private void btnTestConnection_Click(object sender, System.EventArgs e){
			this.Cursor = Cursors.WaitCursor;
			// With no instance in the list nothing is selected, and the test fails.
			bool bTest = lstInstances.SelectedItem != null && SQLSetup.TestServerConnection(lstInstances.SelectedItem.ToString().Trim());
			if(bTest)
				MessageBox.Show("Conexión correcta.", "Conexión con la base de datos correcta.", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show("No se pudo realizar la conexión", "No se pudo realizar la conexión con la base de datos.", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			// Install is enabled only after a successful test of the selected instance.
			btnInstall.Enabled = bTest;
			this.Cursor = Cursors.Default;
		}

		private void btnInstall_Click(object sender, System.EventArgs e){
			strDBInstanceName = lstInstances.SelectedItem.ToString().Trim();
			bool bSuccess = false;

			try{
				// Add the database tables and procs
				for(int i = 0; i < strDBScriptArray.Length; i++){
					string strSQL =  SQLSetup.GetSql(strDBScriptArray[i]);
					try{SQLSetup.RunSql(strSQL, strDBInstanceName);}
					catch(SqlException ex){
						// These three SQL error numbers are tolerated and the next script runs;
						// any other error ends the loop and propagates.
						if(ex.Number != 15023 && ex.Number != 15063 && ex.Number != 15410) throw ex;
					}
				}
				bSuccess = true;
			}
			catch{
				throw;
			}
			finally{
				// Setting DialogResult closes the modal dialog. A failed script leaves bSuccess
				// false, so the result is Abort and the installer throws.
				if(bSuccess)
					this.DialogResult = DialogResult.OK;
				else
					this.DialogResult = DialogResult.Abort;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e){
			// An empty name marks the cancel; the installer throws on Cancel.
			strDBInstanceName= "";
			this.DialogResult = DialogResult.Cancel;
		}

		private void SelectDB_Load(object sender, System.EventArgs e){
			string[] strInstances = SQLSetup.GetInstances();
			while(lstInstances.Items.Count > 0)
				lstInstances.Items.RemoveAt(0);

			for(int i=0; i < strInstances.Length; i++)
				lstInstances.Items.Add(strInstances[i]);

			// The first instance is preselected; with no instances the list stays empty.
			if(lstInstances.Items.Count > 0) lstInstances.SelectedIndex=0;
		}

		private void lstInstances_SelectedIndexChanged(object sender, System.EventArgs e){
			// Any change of selection needs a new test before Install is allowed.
			btnInstall.Enabled=false;
		}
	}
}
