using System;
using System.Collections.Generic;
using System.Configuration.Install;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;

namespace DALIScheduler
{
    /// <summary>
    /// What the service control manager does, after a delay in milliseconds, when the service fails.
    /// </summary>
    public class FailureAction
    {
        public FailureAction(RecoverAction type, int delay)
        {
            Type = type;
            Delay = delay;
        }

        public RecoverAction Type { get; private set; }

        public int Delay { get; private set; }
    }

    /// <summary>
    /// A service installer that also registers the service's failure actions with the service
    /// control manager, where there is one (Windows).
    /// </summary>
    public class ServiceInstallerEx : ServiceInstaller
    {
        private static readonly string[] ScActionNames = { string.Empty, "restart", "reboot", "run" };

        public ServiceInstallerEx()
        {
            FailureActions = new List<FailureAction>();
        }

        public IList<FailureAction> FailureActions { get; private set; }

        protected override void OnCommitted(System.Collections.IDictionary savedState)
        {
            base.OnCommitted(savedState);

            if (FailureActions.Any() && Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                string actions = string.Join("/", FailureActions.Select(a => string.Format("{0}/{1}", ScActionNames[(int)a.Type], a.Delay)));
                using (Process sc = Process.Start(new ProcessStartInfo("sc.exe", string.Format("failure \"{0}\" reset= 86400 actions= {1}", ServiceName, actions)) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    sc.WaitForExit();
                }
            }
        }
    }
}
