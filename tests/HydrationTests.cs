/*
 * Loads field metadata through MetaDataManager.HydrateFromEmsx from a StandInServer on
 * localhost:8194, checks the fields, enum sets and request extract it yields, and has
 * ExcelAdapter.HydrateMetaData push the same data into a Workbook. Other tests start the server on
 * edited shipped data, or not at all, to reach each failure message, and one follows
 * BlpApiAdapter's connection statuses. Every test stops its server in finally, since
 * NoServerMeansNoSession needs the port free.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using Bloomberglp.Blpapi;
using Microsoft.Office.Interop.Excel;
using Talrotro.EMSX.ControlPanel.Common;
using Talrotro.EMSX.ControlPanel.Model;
using Xunit;

namespace Talrotro.EMSX.ControlPanel.Tests
{
    /// <summary>
    /// The field metadata loaded from the stand-in API service at localhost:8194, where
    /// BlpApiAdapter's session options look, as ControlPanel.InitializeVMs loads it.
    /// </summary>
    public class HydrationTests
    {
        /// <summary>
        /// FailureMessage is static, so only the manager is fresh per test; each failing test reads
        /// the message right after its own run.
        /// </summary>
        readonly MetaDataManager m_mdm = TestSupport.FreshMetaDataManager();

        public HydrationTests()
        {
            // PropertyManager.thePM is static, so each test sets the beta service itself instead
            // of relying on what an earlier test left.
            PropertyManager.thePM.EmsxService = Constants.k_EMSXBetaSvc;
        }

        [Fact]
        public void HydratesFromTheServiceThenPushesToTheWorkbook()
        {
            StandInServer server = StandInServer.Start("localhost", 8194);
            try
            {
                Assert.True(m_mdm.HydrateFromEmsx());
            }
            finally
            {
                server.Stop();
            }

            FieldInfo limitPrice = m_mdm.GetFieldByName("EMSX_LIMIT_PRICE");
            // Fields[Id] is the same object, so a field's Id is its position in Fields.
            Assert.Same(limitPrice, m_mdm.Fields[limitPrice.Id]);
            Assert.Equal(Category.Order | Category.Route | Category.Input | Category.Subscription | Category.User, limitPrice.Category);
            Assert.Equal(3, m_mdm.GetFieldByName("EMSX_TICKER").Id);
            Assert.Equal("BUY,SELL,SHRT,COVR", m_mdm.FieldEnumValues["EMSX_SIDE"]);
            Assert.Equal(new[] { "EMSX_ORDER_TYPE", "EMSX_SIDE", "EMSX_TIF" }, m_mdm.FieldEnumValues.Keys.OrderBy(k => k));
            // The extract holds ':'-separated entries, each a request name and two ';'-separated
            // field lists joined by commas, as the RouteEx entry shows; a name may head several
            // entries, hence Distinct.
            string[] requests = m_mdm.RequestInfoExtract.Split(':');
            Assert.Equal(new[] { "CreateOrder", "CreateOrderAndRouteEx", "ModifyOrderEx", "ModifyRouteEx", "RouteEx" },
                requests.Select(r => r.Split(',')[0]).Distinct().OrderBy(r => r));
            Assert.Contains("RouteEx,EMSX_SEQUENCE;EMSX_AMOUNT;EMSX_BROKER;EMSX_ORDER_TYPE;EMSX_TIF;EMSX_HAND_INSTRUCTION;EMSX_STRATEGY_NAME,"
                + "EMSX_LIMIT_PRICE;EMSX_STOP_PRICE;EMSX_GTD_DATE", requests);
            // Broker Field 3 resolves only once hydration has loaded the broker fields;
            // SchemaTests finds it unknown in a fresh manager.
            Schema saved = new Schema("Ticker,Broker Field 3");
            Assert.False(saved.HadInvalid);
            Assert.Equal("EMSX_BROKER_FIELD3", saved.GetFieldAt(1).Name);

            string moniker;
            Workbook workbook = TestSupport.OpenEmsxWorkbook(out moniker);
            Assert.True(new ExcelAdapter(moniker).HydrateMetaData());
            // The workbook gets the field chunks in order, the request text unchanged, and the
            // three enum sets as order type, side and TIF.
            Assert.Equal(m_mdm.GetFieldInfoExtract(), workbook.FieldInfo);
            Assert.Equal(m_mdm.RequestInfoExtract, workbook.RequestInfo);
            Assert.Equal(new[] { m_mdm.FieldEnumValues["EMSX_ORDER_TYPE"], "BUY,SELL,SHRT,COVR", m_mdm.FieldEnumValues["EMSX_TIF"] }, workbook.EnumInfo);
        }

        [Fact]
        public void NoServerMeansNoSession()
        {
            Assert.False(m_mdm.HydrateFromEmsx());
            Assert.Equal("Unable to get session.", MetaDataManager.FailureMessage);
        }

        [Fact]
        public void TooSmallACatalogueMeansNotAuthorized()
        {
            XDocument data = StandInServer.ShippedData();
            // Keeping only the first twenty shipped fields makes the catalogue too small, which
            // hydration reports as missing authorization.
            data.Root.Element("Fields").Elements().Skip(20).Remove();
            StandInServer server = StandInServer.Start("localhost", 8194, data);
            try
            {
                Assert.False(m_mdm.HydrateFromEmsx());
            }
            finally
            {
                server.Stop();
            }
            Assert.Equal("User is not authorized to connect to EMSX API.", MetaDataManager.FailureMessage);
        }

        [Fact]
        public void AnEarlierErrorReplyDoesNotSkipTheBrokerFields()
        {
            XDocument refusing = StandInServer.ShippedData();
            // An extra EMSX_TEAM element on the first operation makes this run fail; the next run
            // on the same manager, against unedited data, must still load the broker fields.
            refusing.Root.Element("Operations").Element("Operation").Add(new XElement("Element", new XAttribute("name", "EMSX_TEAM")));
            StandInServer server = StandInServer.Start("localhost", 8194, refusing);
            try
            {
                Assert.False(m_mdm.HydrateFromEmsx());
            }
            finally
            {
                server.Stop();
            }

            server = StandInServer.Start("localhost", 8194);
            try
            {
                Assert.True(m_mdm.HydrateFromEmsx());
            }
            finally
            {
                server.Stop();
            }
            Assert.NotNull(m_mdm.GetFieldByName("EMSX_BROKER_FIELD1"));
        }

        [Fact]
        public void AdapterConnectsToAServiceTheServerHoldsOnly()
        {
            StandInServer server = StandInServer.Start("localhost", 8194);
            // The server holds the prod service but not //blp/nosuchsvc, and each adapter gets its
            // own recording delegate.
            var held = new BlpApiAdapter(Constants.k_EMSXProdSvc, Record(out List<BlpApiAdapterDelegateStatus> heldStatuses, out ManualResetEvent heldCalled));
            var lacking = new BlpApiAdapter("//blp/nosuchsvc", Record(out List<BlpApiAdapterDelegateStatus> lackingStatuses, out ManualResetEvent lackingCalled));
            try
            {
                Assert.True(held.WaitForConnection(5000));
                Assert.True(heldCalled.WaitOne(5000));
                Assert.Equal(new[] { BlpApiAdapterDelegateStatus.NewConnection }, heldStatuses);

                // A session that ends while connected leaves the adapter disconnected, to retry.
                Session session;
                Assert.True(held.TryGetApiSession(0, out session));
                session.Stop();
                Assert.False(held.IsConnected);
                // Checked with no wait after Stop, so Disconnected must be delivered before Stop
                // returns; the lacking adapter below never reports NewConnection.
                Assert.Equal(new[] { BlpApiAdapterDelegateStatus.NewConnection, BlpApiAdapterDelegateStatus.Disconnected }, heldStatuses);

                Assert.True(lackingCalled.WaitOne(5000));
                Assert.False(lacking.IsConnected);
                Assert.Equal(new[] { BlpApiAdapterDelegateStatus.Disconnected }, lackingStatuses);
            }
            finally
            {
                held.Dispose();
                lacking.Dispose();
                server.Stop();
            }
        }

        static BlpApiAdapterDelegate Record(out List<BlpApiAdapterDelegateStatus> statuses, out ManualResetEvent called)
        {
            // Lambdas cannot capture out parameters, so locals holding the same list and event are
            // captured instead; the event stays set after the first status.
            var seen = statuses = new List<BlpApiAdapterDelegateStatus>();
            var signal = called = new ManualResetEvent(false);
            return (apiEvent, status) =>
            {
                seen.Add(status);
                signal.Set();
            };
        }
    }
}
