/*
 * Bridges the control panel to VBA macros in an Excel workbook: each operation names a macro and
 * hands it, with its arguments, to Application.Run through reflection on an instance rented from
 * RunningTableUtil for the stored moniker. Construction first records the active workbook name,
 * which each later call except the one in Dispose reactivates before Run, then runs the init macro
 * and throws unless it returns true. Calls retry only until Run is reached; after that a failure
 * surfaces as a default(T) result. Among the call helpers, only the parameterless sub variant logs
 * failures, and Logger sends its own messages back through an adapter, so logging travels this
 * path too.
 */
using Talrotro.EMSX.ControlPanel.Common.Utils;
using Talrotro.EMSX.ControlPanel.Model;
using Talrotro.Util;
using Microsoft.Office.Interop.Excel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace Talrotro.EMSX.ControlPanel.Common
{
    public class ExcelAdapter : IDisposable
    {
        static public readonly System.Reflection.Missing na = System.Reflection.Missing.Value;
        /// <summary>
        /// Each VBA call is tried NumRetries times with RetryWaitPeriod milliseconds between tries,
        /// as long as it fails before Application.Run is called. Once Run was called the macro is
        /// not run again, as it may already have acted. With 3 tries and 10 ms, a call gives up
        /// after about 30 ms of waiting.
        /// </summary>
        static public readonly int NumRetries = 3;
        static public readonly int RetryWaitPeriod = 10;

        /// <summary>
        /// Moniker handed to RunningTableUtil.RentExcelInstance on every call; the
        /// Application-based constructor leaves it null.
        /// </summary>
        private string applicationMoniker;
        /// <summary>
        /// Held only so Dispose can release it; the VBA calls go through the rented instance, not
        /// this reference.
        /// </summary>
        private Microsoft.Office.Interop.Excel.Application m_xlApp;

        // Mapping from BlotterType to blotter name
        private readonly Dictionary<BlotterType, string> m_blotterNames = new Dictionary<BlotterType, string>();

        /// <summary>
        /// When xlApp is null, an error is logged and the constructor returns early without
        /// throwing, so WorkbookName stays null and the init macro never runs.
        /// </summary>
        public ExcelAdapter(Microsoft.Office.Interop.Excel.Application xlApp)
        {
            m_xlApp = xlApp;

            // Both constructors fill the same three entries; IsBlotterPresent and GetBlotterSchema
            // index this map, so a BlotterType without an entry throws KeyNotFoundException there.
            m_blotterNames[BlotterType.Order] = Constants.k_OrderBlotterName;
            m_blotterNames[BlotterType.Route] = Constants.k_RouteBlotterName;
            m_blotterNames[BlotterType.Stage] = Constants.k_StageBlotterName;
            
            if (m_xlApp == null)
            {
                Logger.Error("Excel application is not set!!!");
                return;
            }

            // Must come before any VBA call, since each helper except the after-close one
            // reactivates WorkbookName before Run; the workbook active at this moment becomes the
            // target of all later macros.
            RefreshWorkbookConnectionRunningTable();

            // A call that never returns normally yields default(bool), which is false, so failing
            // to reach or run the init macro also ends in this exception.
            bool res = CallVBAFunc0RunningTable<Boolean>(Constants.vba_InitEmsx);
            if (res == false)
            {
                throw new Exception("Failed to initialize EMSX engine.");
            }
        }

        /// <summary>
        /// Same setup as the Application overload but with no null check; m_xlApp stays null, so
        /// Dispose here only runs the stop macro.
        /// </summary>
        public ExcelAdapter(string appMoniker)
        {
            this.applicationMoniker = appMoniker;

            m_blotterNames[BlotterType.Order] = Constants.k_OrderBlotterName;
            m_blotterNames[BlotterType.Route] = Constants.k_RouteBlotterName;
            m_blotterNames[BlotterType.Stage] = Constants.k_StageBlotterName;
            
            RefreshWorkbookConnectionRunningTable();

            bool res = CallVBAFunc0RunningTable<Boolean>(Constants.vba_InitEmsx);
            if (res == false)
            {
                throw new Exception("Failed to initialize EMSX engine.");
            }
        }

        /// <summary>
        /// Pushes metadata in a fixed order: each field-info extract, then the request info, then
        /// the enums. It stops at the first macro that does not return true. With an empty enum map
        /// it returns false even though field and request info were already sent.
        /// </summary>
        public bool HydrateMetaData()
        {
            MetaDataManager mdm = MetaDataManager.theMDM;
            List<string> lists = mdm.GetFieldInfoExtract();
            for (int i = 0; i < lists.Count; i++)
            {
               // A failed call also yields false, so an unreachable workbook stops hydration at
               // the first extract.
               if (!CallVBAFunc1RunningTable<Boolean, string>(Constants.vba_SetFieldInfo, lists[i]))
                   return false;
            }

            //set request info
            if (!CallVBAFunc1RunningTable<Boolean, string>(Constants.vba_SetRequestInfo, mdm.RequestInfoExtract))
            {
                return false;
            }
            
            return (mdm.FieldEnumValues.Count > 0 && HydrateEnums());
        }

        /// <summary>
        /// Sends the order-type, side and EMSX_TIF value sets in one call, in that positional
        /// order, which must match the enum macro's parameters; an empty map returns false without
        /// calling.
        /// </summary>
        public bool HydrateEnums()
        {
            MetaDataManager mdm = MetaDataManager.theMDM;
            if (mdm.FieldEnumValues.Count > 0)
            {
                // A key missing from FieldEnumValues is sent as an empty string; for example, a
                // map holding only EMSX_SIDE sends an empty first argument, the side values, then
                // an empty third.
                string ordertypeset = "";
                string tifset = "";
                string sideset = "";
                if (mdm.FieldEnumValues.ContainsKey("EMSX_ORDER_TYPE"))
                {
                    ordertypeset = mdm.FieldEnumValues["EMSX_ORDER_TYPE"];
                }
                if (mdm.FieldEnumValues.ContainsKey("EMSX_SIDE"))
                {
                    sideset = mdm.FieldEnumValues["EMSX_SIDE"];
                }
                if (mdm.FieldEnumValues.ContainsKey("EMSX_TIF"))
                {
                    tifset = mdm.FieldEnumValues["EMSX_TIF"];
                }


                return CallVBAFunc3RunningTable<Boolean, string, string, string>(Constants.vba_SetEnumInfo, ordertypeset, sideset, tifset);
            }
            else
                return false;
        }

        /// <summary>
        /// Set by RefreshWorkbookConnectionRunningTable and reset to null by Dispose; read by every
        /// helper that reactivates the workbook before Run.
        /// </summary>
        public string WorkbookName { get; private set; }

        /// <summary>
        /// The three log methods pass the message to a workbook logging macro through
        /// CallVBASub1RunningTable, which swallows failures, so a lost log line raises nothing.
        /// </summary>
        public void LogError(string message)
        {
            CallVBASub1RunningTable("emsx_LogError", message);
        }

        public void LogAudit(string message)
        {
            CallVBASub1RunningTable("emsx_LogAudit", message);
        }

        public void Log(string message)
        {
            CallVBASub1RunningTable("emsx_LogInfo", message);
        }

        /// <summary>
        /// Records the name of the workbook active in the rented instance, trying up to 20 times
        /// with a 10 ms sleep after each failed try (about 200 ms at most). If every try throws,
        /// WorkbookName keeps its previous value, null on a fresh adapter. Calling it again
        /// retargets all later macro calls to whichever workbook is active then.
        /// </summary>
        public void RefreshWorkbookConnectionRunningTable()
        {
            RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
            {
                for (int i = 0; i < 20; ++i)
                {
                    try
                    {
                        this.WorkbookName = Talrotro.Util.ExcelUtilVba.GetActiveWorkbook(a);
                    }
                    catch
                    {
                        System.Threading.Thread.Sleep(10);
                        continue;
                    }
                    break;
                }
            });
        }

        /// <summary>
        /// Each action method below runs one parameterless macro through CallVBASub0RunningTable
        /// and returns nothing, so a failed macro is visible only in the log.
        /// </summary>
        public void StageClone()
        {
            CallVBASub0RunningTable(Constants.vba_StageClone);
        }

        public void StageActivate()
        {
            CallVBASub0RunningTable(Constants.vba_StageActivate);
        }

        public void StageDeactivate()
        {
            CallVBASub0RunningTable(Constants.vba_StageDeactivate);
        }

        public void StageActivateAll()
        {
            CallVBASub0RunningTable(Constants.vba_StageActivateAll);
        }

        public void StageDeactivateAll()
        {
            CallVBASub0RunningTable(Constants.vba_StageDeactivateAll);
        }

        public void StageHide()
        {
            CallVBASub0RunningTable(Constants.vba_StageHide);
        }

        public void StageShow()
        {
            CallVBASub0RunningTable(Constants.vba_StageShow);
        }

        public void OrderClone()
        {
            CallVBASub0RunningTable(Constants.vba_OrderClone);
        }

        public void OrderRoute()
        {
            CallVBASub0RunningTable(Constants.vba_OrderRoute);
        }

        public void OrderModify()
        {
            CallVBASub0RunningTable(Constants.vba_OrderModify);
        }

        public void OrderCancel()
        {
            CallVBASub0RunningTable(Constants.vba_OrderCancel);
        }

        public void RouteClone()
        {
            CallVBASub0RunningTable(Constants.vba_RouteClone);
        }

        public void RouteModify()
        {
            CallVBASub0RunningTable(Constants.vba_RouteModify);
        }

        public void RouteCancel()
        {
            CallVBASub0RunningTable(Constants.vba_RouteCancel);
        }

        /// <summary>
        /// The Goto methods run each blotter's activate macro the same way.
        /// </summary>
        public void GotoStage()
        {
            CallVBASub0RunningTable(Constants.vba_ActivateStageBlotter);
        }
        public void GotoOrder()
        {
            CallVBASub0RunningTable(Constants.vba_ActivateOrderBlotter);
        }
        public void GotoRoute()
        {
            CallVBASub0RunningTable(Constants.vba_ActivateRouteBlotter);
        }

        /// <summary>
        /// Asks the workbook whether the blotter named for this type exists; a failed call also
        /// reads as false.
        /// </summary>
        public bool IsBlotterPresent(BlotterType type)
        {
            return CallVBAFunc1RunningTable<bool, string>(Constants.vba_IsBlotterPresent, m_blotterNames[type]);
        }

        /// <summary>
        /// False also when the query itself fails, so a stopped engine and an unreachable workbook
        /// look the same to callers.
        /// </summary>
        public bool IsEngineRunning() 
        {
            return CallVBAFunc0RunningTable<Boolean>(Constants.vba_IsEmsxRunning);
        }

        /// <summary>
        /// Builds a Schema from the header string of the blotter mapped to this type. Headers that
        /// are null or empty give null instead of a Schema, and a failed call yields
        /// default(string), null, so it also gives null.
        /// </summary>
        public Schema GetBlotterSchema(BlotterType type)
        {
            string headers = this.GetBlotterHeaders(m_blotterNames[type]);

            if (string.IsNullOrEmpty(headers))
                return null;

            return new Schema(headers);
        }

        /// <summary>
        /// Stops the engine through the variant that skips reactivating WorkbookName, so no step
        /// depends on that name. It then releases the held Application, if any, and clears both
        /// fields.
        /// </summary>
        public void Dispose()
        {
            CallVBAFunc0_AfterWorkbookClosedRunningTable<Boolean>(Constants.vba_StopEmsx);
            if (m_xlApp != null)
            {
                Talrotro.Util.Excel.ExcelUtil.Release(ref m_xlApp);
            }
            // reset
            m_xlApp = null;
            WorkbookName = null;
        }

        /// <summary>
        /// The eight settings follow the macro name positionally, so their order here must match
        /// the start macro's parameter list; false means the macro returned false or the call
        /// failed.
        /// </summary>
        public bool StartEmsx(long waitTime, bool IsBeta, bool caseSensitiveFields, string teamName, bool IsAutoActivate, string orderFields, string routeFields, string stageFields)
        {
            return CallVBAFunc8RunningTable<Boolean, long, bool, bool, string, bool, string, string, string>(
                Constants.vba_StartEmsx, waitTime, IsBeta, caseSensitiveFields, teamName, IsAutoActivate, orderFields, routeFields, stageFields);
        }

        /// <summary>
        /// Unlike the stop call in Dispose, this reactivates WorkbookName first.
        /// </summary>
        public bool StopEmsx()
        {
            return CallVBAFunc0RunningTable<Boolean>(Constants.vba_StopEmsx);
        }

        /// <summary>
        /// Returns the header string for the named range, or null when the call fails.
        /// </summary>
        public string GetBlotterHeaders(string rangeName)
        {
            return CallVBAFunc1RunningTable<string, string>(Constants.vba_GetBlotterHeaders, rangeName);
        }

        // <summary>
        // Call VBA sub using run-rot excel instance 
        // <\summary>
        // <param name="sub"><\param>
        public void CallVBASub0RunningTable(string sub)
        {
            // The attempt that completes without throwing exits via break. A failure is logged
            // once no attempt is left.
            bool runCalled = false;
            // runCalled is written inside the lambda, which captures this local, and read by the
            // catch; once it is true the loop condition stops further tries, whether Run returned
            // or threw.
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[1];
                        parameters[0] = sub;
                        // Set before Run rather than after, so an exception from Run or from the
                        // macro itself still counts as a reached call and is not retried.
                        runCalled = true;
                        // Invokes Application.Run late-bound with the macro name as its first
                        // argument, using CurrentUICulture for the reflective call.
                        a.GetType().InvokeMember("Run", BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.DeclaredOnly |BindingFlags.NonPublic, null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch (Exception e)
                {
                    // Logs when Run was reached, since the loop ends after this catch, or on the
                    // last try. With 3 tries: if SetActiveWorkbook throws on tries 0 and 1,
                    // nothing is logged, and a third throw on try 2 is logged; if Run throws on
                    // try 0, it is logged at once and no retry follows.
                    if (runCalled || i == NumRetries - 1)
                    {
                        Logger.Error(String.Format("{0} failed: {1}", sub, e.GetBaseException().Message));
                    }
                    // This wait also happens after a reached Run, just before the loop exits.
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                // Reached only when Run returned normally; the loop condition alone would also end
                // it, since runCalled is then true.
                break;
            }
        }

        // <summary>
        // Call VBA sub using run-rot excel instance 
        // <\summary>
        // <param name="sub"><\param>
        // <param name="data"><\param>
        public void CallVBASub1RunningTable(string sub, string data)
        {
            // Same retry rule as CallVBASub0RunningTable with one argument, but every failure is
            // swallowed without logging; logging here through Logger would route back into this
            // method via LogError.
            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[2];
                        parameters[0] = sub;
                        // The string follows the macro name, so Run passes it as the macro's first
                        // argument.
                        parameters[1] = data;

                        runCalled = true;
                        a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, 
                            null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <returns><\returns>
        public T CallVBAFunc0RunningTable<T>(string function)
        {
            // Returned whenever no try completes normally, e.g. false for bool and null for
            // string, so callers cannot tell a failed call from that value.
            T retVal = default(T);

            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        Talrotro.Util.ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[1];
                        parameters[0] = function;
                        // A cast failure from an unexpected VBA return type fails the call, which
                        // then returns default(T) without running the macro again.
                        runCalled = true;
                        retVal = (T)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance, ignoring the Workbooks value
        // <\summary>
        // <param name="function"><\param>
        // <returns><\returns>
        public T CallVBAFunc0_AfterWorkbookClosedRunningTable<T>(string function)
        {
            // Same as CallVBAFunc0RunningTable but without SetActiveWorkbook, so no step depends
            // on WorkbookName; Dispose relies on this.
            T retVal = default(T);

            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        object[] parameters = new object[1];
                        parameters[0] = function;
                        runCalled = true;
                        retVal = (T)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc1RunningTable<T1, T2>(string function, T2 data)
        {
            // The argument is placed in the object array as is; its runtime type is what goes to
            // Run after the macro name.
            T1 retVal = default(T1);
            
            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[2];
                        parameters[0] = function;
                        parameters[1] = data;
                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            
            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data1"><\param>
        // <param name="data2"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc2RunningTable<T1, T2, T3>(string function, T2 data1, T3 data2)
        {
            // Two-argument variant with the same retry rule; the arguments follow the macro name
            // in parameter order.
            T1 retVal = default(T1);

            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[3];
                        parameters[0] = function;
                        parameters[1] = data1;
                        parameters[2] = data2;

                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic, null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            
            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data1"><\param>
        // <param name="data2"><\param>
        // <param name="data3"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc3RunningTable<T1, T2, T3, T4>(string function, T2 data1, T3 data2, T4 data3)
        {
            // Used by HydrateEnums; a failed call returns default(T1), which is false there.
            T1 retVal = default(T1);

            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[4];
                        parameters[0] = function;
                        parameters[1] = data1;
                        parameters[2] = data2;
                        parameters[3] = data3;

                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            
            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data1"><\param>
        // <param name="data2"><\param>
        // <param name="data3"><\param>
        // <param name="data4"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc4RunningTable<T1, T2, T3, T4, T5>(string function, T2 data1, T3 data2, T4 data3, T5 data4)
        {
            // The variants from four to eight arguments differ only in array size: element 0 holds
            // the macro name and element n holds argument n.
            T1 retVal = default(T1);
            
            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[5];
                        parameters[0] = function;
                        parameters[1] = data1;
                        parameters[2] = data2;
                        parameters[3] = data3;
                        parameters[4] = data4;

                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch (Exception e)
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            
            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data1"><\param>
        // <param name="data2"><\param>
        // <param name="data3"><\param>
        // <param name="data4"><\param>
        // <param name="data5"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc5RunningTable<T1, T2, T3, T4, T5, T6>(string function, T2 data1, T3 data2, T4 data3, T5 data4, T6 data5)
        {
            T1 retVal = default(T1);
            
            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[6];
                        parameters[0] = function;
                        parameters[1] = data1;
                        parameters[2] = data2;
                        parameters[3] = data3;
                        parameters[4] = data4;
                        parameters[5] = data5;
                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch (Exception e)
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }

            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data1"><\param>
        // <param name="data2"><\param>
        // <param name="data3"><\param>
        // <param name="data4"><\param>
        // <param name="data5"><\param>
        // <param name="data6"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc6RunningTable<T1, T2, T3, T4, T5, T6, T7>(string function, T2 data1, T3 data2, T4 data3, T5 data4, T6 data5, T7 data6)
        {
            T1 retVal = default(T1);

            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[7];
                        parameters[0] = function;
                        parameters[1] = data1;
                        parameters[2] = data2;
                        parameters[3] = data3;
                        parameters[4] = data4;
                        parameters[5] = data5;
                        parameters[6] = data6;
                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch (Exception e)
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data1"><\param>
        // <param name="data2"><\param>
        // <param name="data3"><\param>
        // <param name="data4"><\param>
        // <param name="data5"><\param>
        // <param name="data6"><\param>
        // <param name="data7"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc7RunningTable<T1, T2, T3, T4, T5, T6, T7, T8>(string function, T2 data1, T3 data2, T4 data3, T5 data4, T6 data5, T7 data6, T8 data7)
        {
            T1 retVal = default(T1);

            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a => 
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        object[] parameters = new object[8];
                        parameters[0] = function;
                        parameters[1] = data1;
                        parameters[2] = data2;
                        parameters[3] = data3;
                        parameters[4] = data4;
                        parameters[5] = data5;
                        parameters[6] = data6;
                        parameters[7] = data7;
                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                        
                    });
                }
                catch (Exception e)
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
           return retVal;
        }

        // <summary>
        // Call VBA func using run-rot excel instance
        // <\summary>
        // <param name="function"><\param>
        // <param name="data1"><\param>
        // <param name="data2"><\param>
        // <param name="data3"><\param>
        // <param name="data4"><\param>
        // <param name="data5"><\param>
        // <param name="data6"><\param>
        // <param name="data7"><\param>
        // <param name="data8"><\param>
        // <returns><\returns>
        public T1 CallVBAFunc8RunningTable<T1, T2, T3, T4, T5, T6, T7, T8, T9>(string function, T2 data1, T3 data2, T4 data3, T5 data4, T6 data5, T7 data6, T8 data7, T9 data8)
        {
            // StartEmsx calls this one; a failed call returns default(T1).
            T1 retVal = default(T1);
            
            bool runCalled = false;
            for (int i = 0; i < NumRetries && !runCalled; ++i)
            {
                try
                {
                    RunningTableUtil.RentExcelInstance(applicationMoniker, a =>
                    {
                        ExcelUtilVba.SetActiveWorkbook(a, WorkbookName);
                        // Array length is the argument count plus one for the macro name, so 8
                        // settings need 9 elements.
                        object[] parameters = new object[9];
                        parameters[0] = function;
                        parameters[1] = data1;
                        parameters[2] = data2;
                        parameters[3] = data3;
                        parameters[4] = data4;
                        parameters[5] = data5;
                        parameters[6] = data6;
                        parameters[7] = data7;
                        parameters[8] = data8;
                        runCalled = true;
                        retVal = (T1)a.GetType().InvokeMember("Run", BindingFlags.DeclaredOnly | BindingFlags.Public 
                            | BindingFlags.Instance | BindingFlags.InvokeMethod | BindingFlags.NonPublic,
                                                       null, a, parameters, System.Globalization.CultureInfo.CurrentUICulture);
                    });
                }
                catch (Exception e)
                {
                    System.Threading.Thread.Sleep(RetryWaitPeriod);
                    continue;
                }
                break;
            }
            
            return retVal;
        }
    }
}
