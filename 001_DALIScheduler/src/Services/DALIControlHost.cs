using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Description;
using Dali.Common;
using DALIScheduler.Services.Contract;

namespace DALIScheduler.Services
{
    /// <summary>
    /// Hosts the IDALIControl web service at http://{WebServiceIpAddress}:{WebServicePort}/ with
    /// a BasicHttpBinding, for the one contract version whose namespace the "WebServiceNamespace"
    /// setting names (Mono serves one endpoint per base address).
    /// </summary>
    public class DALIControlHost
    {
        private static readonly Type[] Contracts =
        {
            typeof(IDALIControl), typeof(IDALIControl_V1_1), typeof(IDALIControl_V1_2), typeof(IDALIControl_V1_3)
        };

        private readonly LuxLevelPolling m_LuxLevels;
        private ServiceHost m_Host;

        /// <summary>
        /// The web service answers GetLastLuxLevelRead from the given polling.
        /// </summary>
        public DALIControlHost(LuxLevelPolling luxLevels)
        {
            m_LuxLevels = luxLevels;
        }

        /// <summary>
        /// Settings that are missing take their defaults. Returns false, and logs why, when the
        /// namespace names no version or the address can't be listened on.
        /// </summary>
        public bool Open()
        {
            string ipAddress = ConfigurationManager.AppSettings[DaliHelper.ConfigWebServiceIpAddress];
            if (string.IsNullOrEmpty(ipAddress))
            {
                ipAddress = DaliHelper.DefaultConfigWebServiceIpAddress;
            }
            int port;
            if (!int.TryParse(ConfigurationManager.AppSettings[DaliHelper.ConfigWebServicePort], out port))
            {
                port = DaliHelper.DefaultConfigWebServicePort;
            }
            string contractNamespace = ConfigurationManager.AppSettings[DaliHelper.ConfigWebServiceNamespace];
            if (string.IsNullOrEmpty(contractNamespace))
            {
                contractNamespace = DaliHelper.DefaultConfigWebServiceNamespace;
            }

            Type contract = Contracts.FirstOrDefault(c => c.GetCustomAttribute<ServiceContractAttribute>().Namespace == contractNamespace);
            if (contract == null)
            {
                DaliLogger.Error("The web service has no version with the namespace " + contractNamespace);
                return false;
            }

            var address = new Uri(string.Format("http://{0}:{1}/", ipAddress, port));
            try
            {
                m_Host = new ServiceHost(new DALIControl(m_LuxLevels), address);
                // Exact: only the address of the setting is listened on, not every address of the
                // host.
                var binding = new BasicHttpBinding { HostNameComparisonMode = HostNameComparisonMode.Exact };
                ServiceEndpoint endpoint = m_Host.AddServiceEndpoint(contract, binding, string.Empty);
                // Mono does not take the contract behaviours (RequiredParametersBehavior) from the
                // contract's attributes as .NET does.
                foreach (IContractBehavior behavior in contract.GetCustomAttributes(typeof(IContractBehavior), false))
                {
                    if (!endpoint.Contract.Behaviors.Contains(behavior.GetType()))
                    {
                        endpoint.Contract.Behaviors.Add(behavior);
                    }
                }
                // No help page: Mono opens its listener inside a transaction scope that it leaves
                // open on the calling thread, whose database connections then fail to enlist.
                ServiceDebugBehavior debug = m_Host.Description.Behaviors.Find<ServiceDebugBehavior>();
                debug.HttpHelpPageEnabled = false;
                debug.HttpsHelpPageEnabled = false;
                m_Host.Open();
                DaliLogger.Info(string.Format("The web service listens on {0} ({1}).", address, contractNamespace));
                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("The web service can't listen on " + address, ex);
                if (m_Host != null)
                {
                    m_Host.Abort();
                    m_Host = null;
                }
                return false;
            }
        }

        public void Close()
        {
            if (m_Host == null)
            {
                return;
            }

            try
            {
                m_Host.Close();
            }
            catch (Exception)
            {
                m_Host.Abort();
            }
            m_Host = null;
        }
    }
}
