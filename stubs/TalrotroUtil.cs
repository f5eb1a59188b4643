// Small working replacement for the maker's Excel and help utilities (Talrotro.Util): the
// running table that hands out the Excel instance registered under a moniker, the active
// workbook helpers, the release of an instance, and a plain stand-in for the help window.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Microsoft.Office.Interop.Excel;

namespace Talrotro.Util
{
    public static class RunningTableUtil
    {
        static readonly Dictionary<string, Application> sm_instances = new Dictionary<string, Application>();
        static Application sm_lastStarted;

        internal static void Register(string moniker, Application application)
        {
            lock (sm_instances)
            {
                sm_instances[moniker] = application;
                sm_lastStarted = application;
            }
        }

        /// <summary>
        /// Runs the callback with the Excel instance registered under the moniker; a null moniker
        /// takes the running instance, the one started last. With no such instance the callback
        /// is not run.
        /// </summary>
        public static void RentExcelInstance(string moniker, Action<Application> callback)
        {
            Application application;
            lock (sm_instances)
            {
                if (moniker == null)
                {
                    application = sm_lastStarted;
                }
                else
                {
                    sm_instances.TryGetValue(moniker, out application);
                }
            }
            if (application != null)
            {
                callback(application);
            }
        }
    }

    public static class ExcelUtilVba
    {
        /// <summary>
        /// Throws when no workbook is active.
        /// </summary>
        public static string GetActiveWorkbook(Application application)
        {
            return application.ActiveWorkbook.Name;
        }

        /// <summary>
        /// Throws when no open workbook has that name.
        /// </summary>
        public static void SetActiveWorkbook(Application application, string name)
        {
            Workbook workbook = application.Workbooks.FirstOrDefault(w => w.Name == name);
            if (workbook == null)
            {
                throw new ArgumentException("No open workbook is named '" + name + "'.");
            }
            workbook.Activate();
        }
    }
}

namespace Talrotro.Util.Excel
{
    public static class ExcelUtil
    {
        /// <summary>
        /// Drops the caller's reference to the instance.
        /// </summary>
        public static void Release(ref Application application)
        {
            application = null;
        }
    }
}

namespace Talrotro.Util.Help
{
    /// <summary>
    /// Plain stand-in: there is no help window here, so the request is traced.
    /// </summary>
    public static class HelpProvider
    {
        public static void ShowHelp(object element)
        {
            Trace.WriteLine("Help requested from " + element);
        }
    }
}
