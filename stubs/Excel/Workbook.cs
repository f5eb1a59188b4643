// Stand-in for an open EMSX workbook (Microsoft.Office.Interop.Excel.Workbook) and its VBA
// engine, in its plainest form: each macro that the panel runs keeps what it is given and
// answers from what was kept. It places no orders and draws no sheets. An unknown macro throws,
// as Excel does.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        /// <summary>
        /// The workbook's range name of each blotter.
        /// </summary>
        static readonly Dictionary<string, string> k_blotterRangeNames = new Dictionary<string, string>
        {
            { "Order", "EMSX_Order_cf765742" },
            { "Route", "EMSX_Route_cf765742" },
            { "Stage", "EMSX_Stage_cf765742" }
        };

        static readonly Regex k_blotterMacro = new Regex("^emsx_(Create|Update|Activate)(Order|Route|Stage)Blotter$");

        /// <summary>
        /// The stage, order and route actions and the options dialog: they act on the workbook's
        /// own selection, so they are only recorded.
        /// </summary>
        static readonly string[] k_actionMacros =
        {
            "EMSXStageActivate", "EMSXStageDeactivate", "EMSXStageActivateAll", "EMSXStageDeactivateAll",
            "EMSXStageClone", "EMSXStageHide", "EMSXStageShow",
            "EMSXOrderClone", "EMSXOrderRoute", "EMSXOrderModify", "EMSXOrderCancel",
            "EMSXRouteClone", "EMSXRouteModify", "EMSXRouteCancel",
            "OptionsTool_ITool_Activate"
        };

        readonly object m_lock = new object();
        readonly Dictionary<string, string> m_blotters = new Dictionary<string, string>();

        /// <summary>
        /// Opens the workbook in the application and makes it the active one.
        /// </summary>
        public Workbook(Application application, string name)
        {
            Application = application;
            Name = name;
            FieldInfo = new List<string>();
            Actions = new List<string>();
            Log = new List<string>();
            // Real Excel workbooks come from Application.Workbooks.Add or Open and have no public
            // constructor, whereas this stub adds itself to the application's list and makes
            // itself active.
            application.Workbooks.Add(this);
            Activate();
        }

        public Application Application { get; private set; }

        public string Name { get; private set; }

        public void Activate()
        {
            Application.ActiveWorkbook = this;
        }

        #region Engine state

        public List<string> FieldInfo { get; private set; }

        public string RequestInfo { get; private set; }

        /// <summary>
        /// The order type, side and TIF sets, in that order.
        /// </summary>
        public string[] EnumInfo { get; private set; }

        public object[] StartArguments { get; private set; }

        public bool IsRunning { get; private set; }

        public string ActiveSheet { get; private set; }

        public List<string> Actions { get; private set; }

        public List<string> Log { get; private set; }

        #endregion

        /// <summary>
        /// Excel's Application.Run lives on the application and executes the workbook's VBA,
        /// whereas this stub's Run is on the workbook and executes none of it: blotter macros keep
        /// the header text by range name, the listed actions are only appended to Actions, and the
        /// emsx_ calls set or return the kept state.
        /// </summary>
        internal object Run(string macro, object[] args)
        {
            lock (m_lock)
            {
                Match blotterMacro = k_blotterMacro.Match(macro);
                if (blotterMacro.Success)
                {
                    return RunBlotterMacro(blotterMacro.Groups[1].Value, k_blotterRangeNames[blotterMacro.Groups[2].Value], args);
                }
                if (k_actionMacros.Contains(macro))
                {
                    Actions.Add(macro);
                    return null;
                }
                switch (macro)
                {
                    case "emsx_InitEmsx":
                        return true;
                    case "emsx_SetFieldInfo":
                        FieldInfo.Add((string)args[0]);
                        return true;
                    case "emsx_SetRequestInfo":
                        RequestInfo = (string)args[0];
                        return true;
                    case "emsx_SetEnumInfo":
                        EnumInfo = args.Cast<string>().ToArray();
                        return true;
                    case "emsx_IsBlotterPresentInActiveWorkbook":
                        return m_blotters.ContainsKey((string)args[0]);
                    case "emsx_GetBlotterHeadersFromActiveWorkbook":
                        string headers;
                        return m_blotters.TryGetValue((string)args[0], out headers) ? headers : "";
                    case "emsx_StartEmsx":
                        StartArguments = args;
                        IsRunning = m_blotters.Count > 0;
                        if (!IsRunning)
                        {
                            Log.Add("Cannot start EMSX Engine since blotter has yet been created.");
                        }
                        return IsRunning;
                    case "emsx_IsEmsxRunning":
                        return IsRunning;
                    case "emsx_StopEmsx":
                        IsRunning = false;
                        return true;
                    case "emsx_LogError":
                        Log.Add("ERROR " + args[0]);
                        return null;
                    case "emsx_LogAudit":
                        Log.Add("AUDIT " + args[0]);
                        return null;
                    case "emsx_LogInfo":
                        Log.Add("INFO " + args[0]);
                        return null;
                }
                throw new COMException("Cannot run the macro '" + macro + "'.");
            }
        }

        object RunBlotterMacro(string verb, string rangeName, object[] args)
        {
            switch (verb)
            {
                case "Create":
                    m_blotters[rangeName] = (string)args[0];
                    return true;
                case "Update":
                    if (!m_blotters.ContainsKey(rangeName))
                    {
                        return false;
                    }
                    m_blotters[rangeName] = (string)args[0];
                    return true;
                default:
                    ActiveSheet = rangeName;
                    return null;
            }
        }
    }
}
