/*
 * Holds one controller's site number, controller number and IP text; constructors not given a
 * value leave SiteID and ControllerID at 0 and IP as an empty string.
 */
using System.Management.Instrumentation;
using System.Windows;

namespace DALIScheduler
{
    class Controller
    {
        public int SiteID;
        public int ControllerID;
        public string IP = string.Empty;

        public Controller()
        {
            SiteID = 0;
            ControllerID = 0;
            IP = string.Empty;
        }

        public Controller(int nSiteID, int nControllerID)
        {
            SiteID = nSiteID;
            ControllerID = nControllerID;
            IP = string.Empty;
        }

        public Controller(int nSiteID, int nControllerID, string sID)
        {
            SiteID = nSiteID;
            ControllerID = nControllerID;
            
            IP = sID;
        }
    }
}
