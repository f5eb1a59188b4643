// Stand-in for Excel's Application (Microsoft.Office.Interop.Excel): the host that the panel
// drives. It is not Excel. It holds the open workbooks, one of them active, and Run runs a macro
// by name in the active workbook, as Application.Run does. A new instance registers itself in
// the running table under its moniker, as Excel registers itself in the running object table.
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Talrotro.Util;

namespace Microsoft.Office.Interop.Excel
{
    public class Application
    {
        public Application(string moniker)
        {
            Workbooks = new List<Workbook>();
            RunningTableUtil.Register(moniker, this);
        }

        public List<Workbook> Workbooks { get; private set; }

        public Workbook ActiveWorkbook { get; internal set; }

        /// <summary>
        /// Runs the macro of the active workbook with the arguments, by position.
        /// </summary>
        public object Run(object Macro, params object[] args)
        {
            if (ActiveWorkbook == null)
            {
                throw new COMException("Cannot run the macro '" + Macro + "': no workbook is open.");
            }
            return ActiveWorkbook.Run((string)Macro, args);
        }
    }
}
