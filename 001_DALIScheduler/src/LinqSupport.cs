using System.Linq;
using Dali.Data;

namespace DALIScheduler
{
    /// <summary>
    /// Reads controllers from the database the scheduler's connection string names.
    /// </summary>
    public class LinqSupport
    {
        public static string m_ConnectionString;

        /// <summary>
        /// The stored IP address of the controller, or an empty string when there is none.
        /// </summary>
        public string GetControllerIP(int siteId, int controllerId)
        {
            using (var db = new DALIBuildings(m_ConnectionString))
            {
                return db.ControllerInfo.Where(c => c.SiteId == siteId && c.ControllerId == controllerId)
                    .Select(c => c.IPAddress).FirstOrDefault() ?? string.Empty;
            }
        }
    }
}
