// Plain stand-in for the Office tools host (Bloomberg.OfficeTools.*, Bloomberg.Util.ServiceAdapters):
// the contracts that the panel implements for the host, the host adapter that the panel opens
// with the host's cookie, and the usage metering, which only traces here.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Bloomberg.Util.ServiceAdapters.Excel;

namespace Bloomberg.OfficeTools.Infrastructure.UI.Contracts
{
    public interface IView
    {
        string Title { get; }
    }

    public interface IUserInterfaceHostEventSink
    {
        bool OnApplicationCloseRequested(object requestCorrelator, IDictionary<string, string> args);
        void OnRemoteCloseRequested(object requestCorrelator, IDictionary<string, string> args);
        void OnActivateRequested(object requestCorrelator, IDictionary<string, string> args);
        void OnDeactivateRequested(IDictionary<string, string> args);
        void OnDisplayHelp(IDictionary<string, string> args);
        void OnInitialize(IDictionary<string, string> args);
        void OnFinalize(IDictionary<string, string> args);
    }
}

namespace Bloomberg.OfficeTools.Tool
{
    public static class ToolMetering
    {
        public static void SendBevoEvent(string tool, Guid eventId, bool isUserAction, string action, string details)
        {
            Trace.WriteLine("Metering: " + tool + " " + action + " " + eventId);
        }

        public static void SendMeteringTail(KeyValuePair<string, string>[] parameters)
        {
            foreach (KeyValuePair<string, string> parameter in parameters)
            {
                Trace.WriteLine("Metering: " + parameter.Key + "=" + parameter.Value);
            }
        }
    }
}

namespace Bloomberg.Util.ServiceAdapters
{
    public interface ISmartClientHostEventSink
    {
        void OnSmartClientHostConnected();
        void OnSmartClientHostDisconnected();
    }

    /// <summary>
    /// The host's cookie is the moniker under which the Office application runs.
    /// </summary>
    public class SmartClientHostAdapter
    {
        public SmartClientHostAdapter(object cookie, SynchronizationContext context,
            ISmartClientHostEventSink hostEventSink, IOfficeHostEventSink officeEventSink)
        {
            OfficeApplicationMoniker = cookie == null ? null : cookie.ToString();
        }

        public string OfficeApplicationMoniker { get; private set; }

        /// <summary>
        /// Ends the link to the host. It calls no sink back, since the panel closes it from its
        /// own clean-up.
        /// </summary>
        public void Close(bool disconnect)
        {
        }
    }
}

namespace Bloomberg.Util.ServiceAdapters.Excel
{
    public class ExcelAddress
    {
    }

    public interface IOfficeHostEventSink
    {
        void OnCellChanged(ExcelAddress newCellAddress);
        void OnWorksheetActivated(string worksheetName);
        void OnWorksheetDeactivated(string worksheetName);
        void OnWorkbookBeforeClose(string workbookName);
    }
}
