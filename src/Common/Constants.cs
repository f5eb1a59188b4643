/*
 * Holds the string names shared between the control panel and the workbook. These are two service
 * identifiers (production and beta), the names of the order, route and stage blotters, and the VBA
 * macro names that ExcelAdapter hands to Application.Run. Each macro string must match a workbook
 * procedure exactly, because Run finds it by name at call time and a mismatch only shows up as a
 * failed call.
 */
namespace Talrotro.EMSX.ControlPanel.Common
{
    public class Constants
    {
        public const string k_EMSXProdSvc = "//blp/emapisvc";
        public const string k_EMSXBetaSvc = "//blp/emapisvc_beta";
        /// <summary>
        /// The three blotter names are mapped per BlotterType in both ExcelAdapter constructors and
        /// passed to the presence check and header lookup macros.
        /// </summary>
        public const string k_OrderBlotterName = "EMSX_Order_cf765742";
        public const string k_RouteBlotterName = "EMSX_Route_cf765742";
        public const string k_StageBlotterName = "EMSX_Stage_cf765742";
        public const string vba_IsBlotterPresent = "emsx_IsBlotterPresentInActiveWorkbook";
        public const string vba_GetBlotterHeaders = "emsx_GetBlotterHeadersFromActiveWorkbook";
        public const string vba_CreateOrderBlotter = "emsx_CreateOrderBlotter";
        public const string vba_UpdateOrderBlotter = "emsx_UpdateOrderBlotter";
        public const string vba_CreateRouteBlotter = "emsx_CreateRouteBlotter";
        public const string vba_UpdateRouteBlotter = "emsx_UpdateRouteBlotter";
        public const string vba_CreateStageBlotter = "emsx_CreateStageBlotter";
        public const string vba_UpdateStageBlotter = "emsx_UpdateStageBlotter";
        
        public const string vba_OpenSettings = "OptionsTool_ITool_Activate";
        /// <summary>
        /// The stage, order and route action macros from here through RouteCancel take no arguments
        /// and are run through CallVBASub0RunningTable, so a failure is logged rather than thrown.
        /// </summary>
        public const string vba_StageActivate = "EMSXStageActivate";
        public const string vba_StageDeactivate = "EMSXStageDeactivate";
        public const string vba_StageActivateAll = "EMSXStageActivateAll";
        public const string vba_StageDeactivateAll = "EMSXStageDeactivateAll";
        public const string vba_StageClone = "EMSXStageClone";
        public const string vba_StageHide = "EMSXStageHide";
        public const string vba_StageShow = "EMSXStageShow";

        public const string vba_OrderClone = "EMSXOrderClone";
        public const string vba_OrderRoute = "EMSXOrderRoute";
        public const string vba_OrderModify = "EMSXOrderModify";
        public const string vba_OrderCancel = "EMSXOrderCancel";

        public const string vba_RouteClone = "EMSXRouteClone";
        public const string vba_RouteModify = "EMSXRouteModify";
        public const string vba_RouteCancel = "EMSXRouteCancel";

        /// <summary>
        /// Engine lifecycle and metadata macros: the three setters run during hydration, and the
        /// stop macro is also run from Dispose without reactivating the workbook.
        /// </summary>
        public const string vba_InitEmsx = "emsx_InitEmsx";
        public const string vba_SetFieldInfo = "emsx_SetFieldInfo";
        public const string vba_SetEnumInfo = "emsx_SetEnumInfo";
        public const string vba_SetRequestInfo = "emsx_SetRequestInfo";
        public const string vba_IsEmsxRunning = "emsx_IsEmsxRunning";
        public const string vba_ActivateStageBlotter = "emsx_ActivateStageBlotter";
        public const string vba_ActivateOrderBlotter = "emsx_ActivateOrderBlotter";
        public const string vba_ActivateRouteBlotter = "emsx_ActivateRouteBlotter";
        public const string vba_StartEmsx = "emsx_StartEmsx";
        public const string vba_StopEmsx = "emsx_StopEmsx";
    }
}
