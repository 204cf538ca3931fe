/*
 * Parses a string of packed hex records into a queue of controllers, fetching each IP through
 * LinqSupport, then hands them out front-first with GetNext. Failed controllers are kept in a
 * separate list by AddError and returned either as packed hex records or as a comma-separated list
 * of controller numbers. Prime clears both lists, so it runs before GetNext and AddError.
 */
using System;
using System.Collections.Generic;
using System.Management.Instrumentation;
using System.Collections;
using System.Windows;
using System.Globalization;

namespace DALIScheduler
{
    class Controllers
    {
        public int ErrorCount
        { get { return m_Errors.Count; } }

        private ArrayList m_Controllers = new ArrayList();
        private ArrayList m_Errors = new ArrayList();
        private LinqSupport m_Linq = new LinqSupport();

        public void Prime(string sList, DALISQLHelper.DALISQL DaliSql)
        {
            string sI;
            string sC;
            string sIP;
            int i, c;

            int nOffset = 0;
            
            try
            {
                m_Errors.Clear();
                m_Controllers.Clear();

                while (nOffset < sList.Length)
                {
                    // Each record is 11 hex characters, 8 for the site and 3 for the controller;
                    // e.g. "0000001A00F" gives site 26, controller 15. A length that is not a
                    // multiple of 11 makes Substring throw, leaving the records already read in
                    // the queue.
                    sI = sList.Substring(nOffset, 11);

                    sC = sI.Substring(0, 8);
                    string sD = sI.Substring(8, 3);

                    i = int.Parse(sC, NumberStyles.HexNumber);
                    c = int.Parse(sD, NumberStyles.HexNumber);

                    sIP = m_Linq.GetControllerIP(i, c);

                    m_Controllers.Add(new Controller(i, c, sIP));
                    nOffset += 11;
                }

                DaliSql.Close();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        public Controller GetNext()
        {
            Controller cController = null;

            if (m_Controllers.Count > 0)
            {
                cController = (Controller)m_Controllers[0];
                // Removing index 0 makes the list a queue; null comes back once it is empty.
                m_Controllers.RemoveAt(0);
            }

            return cController;
        }

        public void AddError(int SiteID, int ControllerID)
        {
            Controller cController = new Controller(SiteID, ControllerID);
            m_Errors.Add(cController);
        }

        public void AddError(Controller Failed)
        {
            Controller cController = Failed;
            m_Errors.Add(cController);
        }

        public string ExtractErrors()
        {
            string sErrors = string.Empty;

            foreach (Controller cController in m_Errors)
            {
                // Writes the same 8+3 hex layout Prime reads, so the result can be passed back to
                // Prime.
                sErrors += cController.SiteID.ToString("X8") + cController.ControllerID.ToString("X3");
            }

            return sErrors;
        }

        public string GetControllerList()
        {
            string sList = string.Empty;

            foreach (Controller cController in m_Errors)
            {
                sList += cController.ControllerID.ToString("X3") + ", ";
            }

            if (sList != string.Empty)
            {
                // Drops the trailing ", " after the last entry.
                sList = sList.Remove(sList.Length - 2);
            }

            return sList;
        }
    }
}
