using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Bloomberg.Util;
using Microsoft.Office.Interop.Excel;
using Talrotro.EMSX.ControlPanel.Model;
using Xunit;

// MetaDataManager, PropertyManager and Logger are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Talrotro.EMSX.ControlPanel.Tests
{
    static class TestSupport
    {
        /// <summary>
        /// The settings go to a file of this run's own.
        /// </summary>
        [ModuleInitializer]
        internal static void UseOwnSettingsFile()
        {
            SettingsFile.Path = Path.Combine(Path.GetTempPath(), "emsx-tests-" + Guid.NewGuid() + ".txt");
        }

        internal static MetaDataManager FreshMetaDataManager()
        {
            typeof(MetaDataManager).GetField("sm_theMDM", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return MetaDataManager.theMDM;
        }

        /// <summary>
        /// Starts an Excel stand-in under a new moniker with an EMSX workbook open.
        /// </summary>
        internal static Workbook OpenEmsxWorkbook(out string moniker)
        {
            moniker = "Excel-" + Guid.NewGuid();
            return new Workbook(new Application(moniker), "EMSX.xlsm");
        }
    }
}
