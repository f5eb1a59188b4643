/*
 * Checks ExcelAdapter against Workbook, whose macros only keep what they are given: each test
 * opens a workbook, builds an adapter from the moniker TestSupport hands back, and reads the kept
 * blotters, start arguments, actions and log to see which macros ran. Logger is static, so tests
 * that give it this adapter clear it again in finally.
 */
using System;
using Microsoft.Office.Interop.Excel;
using Talrotro.EMSX.ControlPanel.Common;
using Talrotro.EMSX.ControlPanel.Common.Utils;
using Talrotro.EMSX.ControlPanel.Model;
using Xunit;

namespace Talrotro.EMSX.ControlPanel.Tests
{
    /// <summary>
    /// ExcelAdapter driving the workbook's engine, as the panel joins them: through the Excel
    /// instance rented under the host's moniker.
    /// </summary>
    public class ExcelAdapterTests
    {
        readonly Workbook m_workbook;
        readonly ExcelAdapter m_adapter;

        public ExcelAdapterTests()
        {
            TestSupport.FreshMetaDataManager();
            string moniker;
            m_workbook = TestSupport.OpenEmsxWorkbook(out moniker);
            m_adapter = new ExcelAdapter(moniker);
        }

        [Fact]
        public void OpeningCapturesTheActiveWorkbook()
        {
            Assert.Equal("EMSX.xlsm", m_adapter.WorkbookName);
        }

        [Fact]
        public void OpeningWithNoExcelUnderTheMonikerThrows()
        {
            // Assert.Throws matches the exact type, so the adapter must throw a plain Exception,
            // not a derived one.
            var e = Assert.Throws<Exception>(() => new ExcelAdapter("no Excel runs under this moniker"));
            Assert.Equal("Failed to initialize EMSX engine.", e.Message);
        }

        [Fact]
        public void CreatedBlotterIsFoundAndReadBack()
        {
            Assert.False(m_adapter.IsBlotterPresent(BlotterType.Order));
            // Workbook answers an empty header string for a blotter it lacks, which the adapter
            // must turn into a null schema.
            Assert.Null(m_adapter.GetBlotterSchema(BlotterType.Order));

            Assert.True(m_adapter.CallVBAFunc1RunningTable<bool, string>(Constants.vba_CreateOrderBlotter, "Request Status,Sequence Number,Ticker,EMSX_SIDE"));

            Assert.True(m_adapter.IsBlotterPresent(BlotterType.Order));
            Assert.False(m_adapter.IsBlotterPresent(BlotterType.Route));
            Schema schema = m_adapter.GetBlotterSchema(BlotterType.Order);
            // Sequence Number and Ticker were saved as display names and come back as
            // EMSX_SEQUENCE and EMSX_TICKER, while Request Status keeps its own.
            Assert.Equal(new[] { "Request Status", "EMSX_SEQUENCE", "EMSX_TICKER", "EMSX_SIDE" }, schema.Fields.ConvertAll(f => f.Name));
        }

        [Fact]
        public void EngineStartsWithItsArgumentsInOrderAndStops()
        {
            // With no blotter yet the engine refuses to start; any single blotter, here the stage
            // one, lets the second start succeed.
            Assert.False(m_adapter.StartEmsx(5, true, false, "team", true, "o", "r", "s"));
            m_adapter.CallVBAFunc1RunningTable<bool, string>(Constants.vba_CreateStageBlotter, "Action Trigger,Action");

            Assert.True(m_adapter.StartEmsx(5, true, false, "team", true, "o", "r", "s"));

            // Object equality tells 5 from 5L, so the adapter must pass the delay as a long.
            Assert.Equal(new object[] { 5L, true, false, "team", true, "o", "r", "s" }, m_workbook.StartArguments);
            Assert.True(m_adapter.IsEngineRunning());
            Assert.True(m_adapter.StopEmsx());
            Assert.False(m_adapter.IsEngineRunning());
        }

        [Fact]
        public void ActionsAndGotoRunInTheCapturedWorkbookThoughAnotherIsActive()
        {
            // Constructing Other.xlsx makes it the active workbook, so the adapter must keep
            // running in the workbook it captured when built.
            var other = new Workbook(m_workbook.Application, "Other.xlsx");

            m_adapter.StageClone();
            m_adapter.OrderRoute();
            m_adapter.GotoRoute();

            Assert.Equal(new[] { Constants.vba_StageClone, Constants.vba_OrderRoute }, m_workbook.Actions);
            // Only the Activate branch sets ActiveSheet, so GotoRoute ran the route blotter's
            // activate macro.
            Assert.Equal(Constants.k_RouteBlotterName, m_workbook.ActiveSheet);
            Assert.Empty(other.Actions);
        }

        [Fact]
        public void AMacroThatFailsOnceRunIsNotRunAgainAndIsLogged()
        {
            // The action answers nothing, which is no bool.
            Assert.False(m_adapter.CallVBAFunc0RunningTable<bool>(Constants.vba_OrderCancel));
            Assert.Equal(new[] { Constants.vba_OrderCancel }, m_workbook.Actions);

            Logger.XlAdapter = m_adapter;
            try
            {
                m_adapter.CallVBASub0RunningTable("EMSXNoSuchAction");
            }
            finally
            {
                Logger.XlAdapter = null;
            }
            // The unknown macro's COMException is caught and its message logged through
            // emsx_LogError.
            Assert.Equal(new[] { "ERROR EMSXNoSuchAction failed: Cannot run the macro 'EMSXNoSuchAction'." }, m_workbook.Log);
        }

        [Fact]
        public void LoggerWritesToTheWorkbookOnceItHasAnAdapter()
        {
            Logger.Info("dropped");
            Logger.XlAdapter = m_adapter;
            try
            {
                Logger.Warn("low on fields");
                Logger.Error("failed");
            }
            finally
            {
                Logger.XlAdapter = null;
            }
            // The Info line logged before the adapter was set is dropped, and a warning goes
            // through emsx_LogInfo with a [WARNING] prefix.
            Assert.Equal(new[] { "INFO [WARNING]low on fields", "ERROR failed" }, m_workbook.Log);
        }
    }
}
