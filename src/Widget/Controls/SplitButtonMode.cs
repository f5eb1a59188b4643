/*
 * Defines three split button modes; Split, being zero, is the enum's default value.
 */
namespace Talrotro.EMSX.ControlPanel.Widget.Controls
{
    public enum SplitButtonMode { Split, Dropdown, Button }
}
