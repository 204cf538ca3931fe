/*
 * Installs the scheduler as a Windows service that runs under LocalSystem, starts automatically
 * and has a restart action on failure. The constructor builds both installers in
 * InitializeComponent and only then adds the failure action, because srvcInstaller does not exist
 * before that call. The display name comes from the installer's command line.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;
using System.Linq;
using System.Collections.Generic;

namespace DALIScheduler
{
    [RunInstaller(true)]
	public class ProjectInstaller : System.Configuration.Install.Installer
	{
		private ServiceProcessInstaller spInstaller;
        private ServiceInstallerEx srvcInstaller;

		private Container components = null;

        public ProjectInstaller()
		{
			// This call is required by the Designer.
			this.InitializeComponent();

			srvcInstaller.FailureActions.Add(new FailureAction(RecoverAction.Restart, 1000));
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            var args = Environment.GetCommandLineArgs();

			// 
			// spInstaller
			// 
			this.spInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.srvcInstaller = new ServiceInstallerEx();
			// 
			// spInstaller
			// 
			this.spInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
			this.spInstaller.Password = null;
			this.spInstaller.Username = null;
			// 
			// srvcInstaller
			// 
			this.srvcInstaller.ServiceName = "DALIBuildingsScheduler.vNEW";
			this.srvcInstaller.DisplayName = this.GetServiceDisplayName(args);
			this.srvcInstaller.Description = "DALIBuildings Background Task Scheduler";
			this.srvcInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
			// 
			// ProjectInstaller
			// 
			this.Installers.AddRange(new System.Configuration.Install.Installer[] {
			 this.spInstaller,
			 this.srvcInstaller });
		}

		#endregion

        private string GetServiceDisplayName(string[] commandlineArgs)
        {
            var version = "NEW";
            if (commandlineArgs != null)
            {
                // The first argument starting with --version: wins. For example, --version:2.1
                // yields the fixed name followed by v2.1, a bare --version: yields just v, and
                // with no such argument the suffix is vNEW.
                var versionArgs = commandlineArgs.Where(arg => arg.StartsWith("--version:")).ToList();
                if (versionArgs.Any())
                {
                    var versionArg = versionArgs.First();
                    version = versionArg.Substring("--version:".Length, versionArg.Length - "--version:".Length);
                }
            }
            return String.Format("{0} v{1}", "DALIBuildings Scheduler", version);
        }
	} 
	
}
