/*
 * Defines three blotter kinds; Order, being zero, is the enum's default value.
 */
namespace Talrotro.EMSX.ControlPanel.Common
{
    public enum BlotterType
    {
        Order,
        Route,
        Stage
    }
}
