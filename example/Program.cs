using System;
using System.Windows;
using Bloomberglp.Blpapi;
using Talrotro.EMSX.ControlPanel.Widget;
using Excel = Microsoft.Office.Interop.Excel;

namespace Talrotro.EMSX.ControlPanel.Example
{
    /// <summary>
    /// Does the host's part and no more: starts the stand-in API service on localhost:8194 with
    /// its shipped data, opens the Excel stand-in with an EMSX workbook under a moniker, and shows
    /// the panel that the host would show for that moniker.
    /// </summary>
    static class Program
    {
        const string k_excelMoniker = "Excel-Example";

        [STAThread]
        static void Main()
        {
            StandInServer server = StandInServer.Start("localhost", 8194);
            new Excel.Workbook(new Excel.Application(k_excelMoniker), "EMSX.xlsm");

            var window = new Window
            {
                Title = "EMSX control panel",
                Width = 420,
                Height = 800,
                Content = MainPanel.CreateRootElement(k_excelMoniker)
            };
            new Application().Run(window);
            server.Stop();
        }
    }
}
