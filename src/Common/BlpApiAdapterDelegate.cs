using Bloomberglp.Blpapi;

namespace Talrotro.EMSX.ControlPanel.Common
{
    /// <summary>
    /// The delegateStatus passed with adapter response.
    /// </summary>
    public enum BlpApiAdapterDelegateStatus
    {
        /// <summary>
        /// Disconnected is 0, so a default or unset status reads as Disconnected.
        /// </summary>
        Disconnected,
        NewConnection,
        Connected
    };

    /// <summary>
    /// Calls back for a Bloomberg API event.
    /// </summary>
    public delegate void BlpApiAdapterDelegate(Event apiEvent, BlpApiAdapterDelegateStatus connectorStatus);
}
