/*
 * Static logging front end that forwards each level to the ExcelAdapter in XlAdapter, whose VBA
 * logging macros write the message; while XlAdapter is null, each call is dropped.
 */
namespace Talrotro.EMSX.ControlPanel.Common.Utils
{
    class Logger
    {
        public static ExcelAdapter XlAdapter { get; set; }

        public static void Audit (string message)
        {
            if (XlAdapter != null)
                XlAdapter.LogAudit(message);
        }

        public static void Error (string message)
        {
            if (XlAdapter != null)
                XlAdapter.LogError(message);
        }

        public static void Warn(string message)
        {
            // Warnings share the info macro and are marked only by their prefix.
            if (XlAdapter != null)
                XlAdapter.Log("[WARNING]" + message);
        }

        public static void Info(string message)
        {
            if (XlAdapter != null)
                XlAdapter.Log(message);
        }
    }
}
