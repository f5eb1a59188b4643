/*
 * Holds one process-wide catalogue of order and route fields. The constructor seeds it with fixed
 * internal fields, and HydrateFromEmsx later extends it with metadata fetched from the API
 * service. HydrateFromEmsx sends requests and blocks on a ManualResetEvent, which the
 * HandleResponses callback sets when a reply completes; the callback appends unseen fields to a
 * list and two lookup maps. It then probes broker support and walks the request schemas of order
 * messages into RequestInfoExtract and FieldEnumValues. Each field's Id equals its list index at
 * insertion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

using Talrotro.EMSX.ControlPanel.Common;
using Talrotro.EMSX.ControlPanel.Common.Resource;
using Talrotro.EMSX.ControlPanel.Common.Utils;
using Bloomberg.Util;
using Bloomberglp.Blpapi;

namespace Talrotro.EMSX.ControlPanel.Model
{
    public class MetaDataManager
    {
        /// <summary>
        /// Separates a field's parts (display name, name, type, Id) in GetFieldInfoExtract, and the
        /// values stored in FieldEnumValues.
        /// </summary>
        private const char FIELD_DETAIL_SEPARATOR = ',';
        /// <summary>
        /// Separates whole fields within a GetFieldInfoExtract chunk, and element names within the
        /// lists of RequestInfoExtract.
        /// </summary>
        private const char FIELD_SEPARATOR = ';';

        /// <summary>
        /// Private so that only theMDM creates the instance, which means the internal fields are in
        /// place before any caller sees it.
        /// </summary>
        private MetaDataManager()
        {
            HydrateFromInternalData();
        }

        /// <summary>
        /// Packs fields into strings of entries DisplayName,Name,Type,Id joined by ';'. A chunk
        /// closes whenever the index is a multiple of FIELD_COUNT_THRESHOLD, so index 0 forms a
        /// chunk alone. With 120 fields the chunks are [0], [1..50], [51..100] and the remainder
        /// [101..119]. An empty list gives an empty result.
        /// </summary>
        public List<string> GetFieldInfoExtract()
        {
            var result = new List<string>();

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < m_fields.Count; i++)
            {
                // The field at a closing index is appended without a trailing ';', so each closed
                // chunk ends with a field.
                if ((i % FIELD_COUNT_THRESHOLD) == 0)
                {
                    sb.Append(m_fields[i].DisplayName);
                    sb.Append(FIELD_DETAIL_SEPARATOR);
                    sb.Append(m_fields[i].Name);
                    sb.Append(FIELD_DETAIL_SEPARATOR);
                    sb.Append(m_fields[i].EmsxFieldType.ToString());
                    sb.Append(FIELD_DETAIL_SEPARATOR);
                    sb.Append(m_fields[i].Id.ToString());
                    result.Add(sb.ToString());
                    sb = new StringBuilder();
                }
                else
                {
                    sb.Append(m_fields[i].DisplayName);
                    sb.Append(FIELD_DETAIL_SEPARATOR);
                    sb.Append(m_fields[i].Name);
                    sb.Append(FIELD_DETAIL_SEPARATOR);
                    sb.Append(m_fields[i].EmsxFieldType.ToString());
                    sb.Append(FIELD_DETAIL_SEPARATOR);
                    sb.Append(m_fields[i].Id.ToString());
                    sb.Append(FIELD_SEPARATOR);
                }
            }
            // A non-empty builder here holds the fields after the last closing index and always
            // ends with ';'. When the last index closes a chunk, the builder is empty and nothing
            // more is added.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
                result.Add(sb.ToString());
            }
            return result;
        }

        /// <summary>
        /// Static, and written only on the session, service, timeout and authorization failure
        /// paths. An exception or a successful run leaves the earlier text in place.
        /// </summary>
        public static string FailureMessage { get; set; }

        /// <summary>
        /// Entries of the form Message,mandatory,optional joined by ':', with each list separated
        /// by ';'. Null until a run completes every schema walk.
        /// </summary>
        public string RequestInfoExtract { get; private set; }

        /// <summary>
        /// Returns true when the metadata loads or was already loaded. Returns false on a session,
        /// service, timeout or authorization failure, each of which sets FailureMessage, and also
        /// on any other exception. The metadata wait and the broker probe share one
        /// ManualResetEvent, so the two must run one after the other.
        /// </summary>
        public bool HydrateFromEmsx()
        {
            // We may get called from design UX repeatedly.  This is because our design env falls back to old design view
            // if there are less fields returned now.  We don't want to do a call again if we already initialized.
            if (m_fields.Count > 40)
            {
                // The internal seed holds 18 or 19 fields, so a count above 40 means server fields
                // were already merged.
                return true;
            }
            // In addition to internal data, we retrieve fields that TSEP has.
            // The fields that blp api returns has level definition, and if a field is part of level 16 in it,
            // it means that it is supported by TSEP.
            BlpApiAdapter blpApiAdapter = null;
            try
            {
                // The adapter routes every session event to HandleResponses, so that callback
                // serves both requests sent below.
                blpApiAdapter = new BlpApiAdapter(PropertyManager.thePM.EmsxService, HandleResponses);
                Session session;

                // Each wait below is bounded by MAX_WAIT_TIME.
                if (!blpApiAdapter.TryGetApiSession(MAX_WAIT_TIME, out session))
                {
                    Logger.Error("TryGetApiSession failed");
                    blpApiAdapter.Dispose();

                    FailureMessage = "Unable to get session.";
                    return false;
                }

                Service service;

                if (!blpApiAdapter.TryGetApiService(MAX_WAIT_TIME, out service))
                {
                    Logger.Error("TryGetApiService failed");
                    blpApiAdapter.Dispose();

                    FailureMessage = "Unable to get service.";
                    return false;
                }
                Logger.Info("Acquired service handle");

                Request request = service.CreateRequest("GetAllFieldMetaData");
                // Created before SendRequest so that a fast reply already finds an event to set.
                // It starts unsignalled, so WaitOne blocks until the reply arrives.
                _responseEvent = new ManualResetEvent(false);
                Logger.Info("Submitted request, beginning wait for meta data");
                // The wait below ends only when HandleResponses sees the final RESPONSE event or
                // throws; other event types never set it.
                session.SendRequest(request, null);

                // wait 30s, should not take any longer than 10s.
                if (!_responseEvent.WaitOne(MAX_WAIT_TIME))
                {
                    FailureMessage = "Timed out while trying to connect to EMSX API.";
                    // After a timeout, clearing the field makes a late reply skip the Set instead
                    // of signalling an event that no one waits on.
                    _responseEvent = null;
                    return false;
                }

                // If there are not the intitial set of fields, it means we were not authorized to query EMSX API.
                if (m_fields.Count < FIELD_COUNT_THRESHOLD)
                {
                    // FIELD_COUNT_THRESHOLD is 50, above the 18 or 19 seeded fields. The check
                    // fails when the reply added few or no fields, which includes a reply that
                    // carried only an error.
                    Logger.Error("m_fields.Count < FIELD_COUNT_THRESHOLD");
                    FailureMessage = "User is not authorized to connect to EMSX API.";
                    return false;
                }

                // If we didn't find some combinations in metadata, we need to add input fields required for broker field apis.
                StringBuilder sbOrderFields = new StringBuilder();

                try
                {
                    // A GetBrokers request for a fixed ticker acts as a probe. The strategy and
                    // broker input fields are added only if it is answered in time without an
                    // error.
                    Request getBrokerField = service.CreateRequest("GetBrokers");
                    if (getBrokerField != null)
                    {
                        getBrokerField.Set("EMSX_TICKER", "IBM US Equity");
                        // Needed because the event is still signalled from the metadata reply;
                        // without Reset, WaitOne would return at once.
                        _responseEvent.Reset();
                        // Only an error in the probe's own reply skips this block.
                        errorReceived = false;
                        session.SendRequest(getBrokerField, null);
                        if (_responseEvent.WaitOne(MAX_WAIT_TIME) && !errorReceived)
                        {
                            {
                                var fieldInfoBasketName = new FieldInfo("EMSX_STRATEGY_NAME",
                                                           "Strategy Name",
                                                           EmsxFieldType.String,
                                                           Category.Input);
                                // Id is taken before Add so that it equals the new index, as in
                                // every other insertion.
                                fieldInfoBasketName.Id = m_fields.Count;
                                m_fields.Add(fieldInfoBasketName);
                                // The indexer, unlike Add, replaces an existing entry instead of
                                // throwing. A name the server already sent therefore maps to this
                                // new object, while the list keeps both.
                                m_fieldsByName[fieldInfoBasketName.Name] = fieldInfoBasketName;
                                m_fieldsByDisplayName[fieldInfoBasketName.DisplayName] = fieldInfoBasketName;
                            }

                            // Adds EMSX_BROKER_FIELD1 to EMSX_BROKER_FIELD10 (Broker Field 1 to
                            // 10), which with the strategy name makes 11 new fields.
                            for (int iii = 1; iii <= 10; ++iii)
                            {
                                var fieldInfo = new FieldInfo("EMSX_BROKER_FIELD" + iii.ToString(),
                                                               "Broker Field " + iii.ToString(),
                                                               EmsxFieldType.String,
                                                               Category.Input);
                                fieldInfo.Id = m_fields.Count;
                                m_fields.Add(fieldInfo);
                                m_fieldsByName[fieldInfo.Name] = fieldInfo;
                                m_fieldsByDisplayName[fieldInfo.DisplayName] = fieldInfo;
                            }

                            // These three messages are walked here and again below, so after a
                            // successful probe each one appears twice in RequestInfoExtract.
                            TryGetMessageElements(ref sbOrderFields, "CreateOrderAndRouteEx", service);
                            TryGetMessageElements(ref sbOrderFields, "RouteEx", service);
                            TryGetMessageElements(ref sbOrderFields, "ModifyRouteEx", service);
                        }
                    }
                }
                catch
                {
                }

                // Any exception in the probe is swallowed above, so a probe failure never fails
                // the whole load. Clearing the field means replies arriving from now on find no
                // event to set.
                _responseEvent = null;

                // If we didn't find any input fields, we should explicitly add fields required for various API messages
                // and use the reference data to not allow user to select the fields
                TryGetMessageElements(ref sbOrderFields, "CreateOrder", service);
                TryGetMessageElements(ref sbOrderFields, "CreateOrderAndRouteEx", service);
                TryGetMessageElements(ref sbOrderFields, "RouteEx", service);
                TryGetMessageElements(ref sbOrderFields, "ModifyOrderEx", service);
                TryGetMessageElements(ref sbOrderFields, "ModifyRouteEx", service);

                // Drops the trailing ':' of the last entry. For example, one message with
                // mandatory A and B and optional C ends as CreateOrder,A;B,C.
                if (sbOrderFields.Length > 0)
                {
                    sbOrderFields.Remove(sbOrderFields.Length - 1, 1);
                }
                RequestInfoExtract = sbOrderFields.ToString();

                // An exception thrown by any schema walk above skips this and lands in the catch,
                // which returns false.
                session.Stop();
                blpApiAdapter.Dispose();
            }
            catch (Exception exception)
            {
                // Only the message is logged; FailureMessage is not updated on this path.
                Logger.Error(exception.Message);
                return false;
            }
            finally
            {
                // Every way out stops the session; a second Dispose does nothing.
                if (blpApiAdapter != null)
                {
                    blpApiAdapter.Dispose();
                }
            }
            return true;
        }

        /// <summary>
        /// When the service defines the operation, appends one entry messageName,mandatory,optional
        /// followed by ':' and returns true. When GetOperation yields null, returns false and
        /// leaves requestInfo unchanged. As a side effect, enumeration values found during the walk
        /// are stored in FieldEnumValues.
        /// </summary>
        public bool TryGetMessageElements(ref StringBuilder requestInfo, string messageName, Service service)
        {
            Operation op = service.GetOperation(messageName);
            if (op != null)
            {
                StringBuilder sbMand = new StringBuilder();
                StringBuilder sbOpt = new StringBuilder();
                ProcessSchemaNode(ref sbMand, ref sbOpt, 0, op.RequestDefinition);
                // Each list still ends with the ';' of its last name. A message with no optional
                // elements leaves an empty last part, as in Msg,A;B,:
                if (sbMand.Length > 0)
                {
                    sbMand.Remove(sbMand.Length - 1, 1);
                }
                if (sbOpt.Length > 0)
                {
                    sbOpt.Remove(sbOpt.Length - 1, 1);
                }
                requestInfo.Append(messageName);
                requestInfo.Append(',');
                requestInfo.Append(sbMand.ToString());
                requestInfo.Append(',');
                requestInfo.Append(sbOpt.ToString());
                requestInfo.Append(':');
                return true;
            }
            return false;
        }
        /// <summary>
        /// depth of the request we want is only 0 and 1, so it should not be more than 5 levels deep. 
        /// </summary>
        private void ProcessSchemaNode(ref StringBuilder sbMand, ref StringBuilder sbOpt, int level, SchemaElementDefinition sed)
        {
            // Recursion below goes deeper only while level is under 2, so levels reach at most 2
            // and this guard cannot trip for walks started at level 0.
            if (level > 5)
            {
                throw new Exception("Request is too deep.");
            }
            SchemaTypeDefinition std = sed.TypeDefinition;
            string name = sed.Name.ToString();
            // Only simple elements are recorded. A complex element contributes its children's
            // names, never its own.
            if (std.IsSimpleType)
            {
                // A MinValues of exactly 1 counts as mandatory; 0 or any other value puts the name
                // in the optional list.
                if (sed.MinValues == 1)
                {
                    sbMand.Append(name);
                    sbMand.Append(FIELD_SEPARATOR);
                }
                else
                {
                    sbOpt.Append(name);
                    sbOpt.Append(FIELD_SEPARATOR);
                }
                if (std.IsEnumerationType == true)
                {
                    StringBuilder sbEnumVals = new StringBuilder();
                    foreach (Constant con in std.Enumeration.Values)
                    {
                        sbEnumVals.Append(con.GetValueAsString());
                        sbEnumVals.Append(FIELD_DETAIL_SEPARATOR);
                    }
                    if (sbEnumVals.Length > 0)
                    {
                        sbEnumVals.Remove(sbEnumVals.Length - 1, 1);
                    }
                    // Keyed by element name alone, so the same name in a later message overwrites
                    // earlier values. For example, constants X, Y and Z are stored as X,Y,Z.
                    m_fieldEnumValues[name] = sbEnumVals.ToString();
                }
            }
            else
            {
                if (std.IsComplexType)
                {
                    foreach (SchemaElementDefinition sub in std.ElementDefinitions)
                    {
                        // The test sits inside the loop, so at level 2 the children of a complex
                        // element are iterated but none is visited.
                        if (level < 2)
                        {
                            ProcessSchemaNode(ref sbMand, ref sbOpt, level + 1, sub);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Session callback for every event; only PARTIAL_RESPONSE and RESPONSE are read. A message
        /// holding ERROR_CODE is logged and sets errorReceived. Any other message is read as
        /// metadata, and each value of each element becomes a FieldInfo.
        /// </summary>
        private void HandleResponses(Event evt, BlpApiAdapterDelegateStatus connectorStatus)
        {
            // Null once no request waits, e.g. after a timeout.
            ManualResetEvent responseEvent = _responseEvent;
            // Reading the field once into a local means that a concurrent clear between the null
            // check and Set cannot cause a null dereference.
            try
            {
                if (evt != null && (evt.Type == Event.EventType.PARTIAL_RESPONSE || evt.Type == Event.EventType.RESPONSE))
                {
                    foreach (Message msg in evt.GetMessages())
                    {
                        Element requestResponse = msg.AsElement;
                        if (requestResponse.HasElement("ERROR_CODE"))
                        {
                            string strError = "Error response recieved: ";
                            int errorCode = requestResponse.GetElementAsInt32("ERROR_CODE");
                            strError += errorCode.ToString();
                            if (requestResponse.HasElement("ERROR_MESSAGE"))
                            {
                                strError += " - ";
                                strError += requestResponse.GetElementAsString("ERROR_MESSAGE");
                            }
                            Logger.Error(strError);
                            errorReceived = true;
                            // Break skips later messages in the same event, but a RESPONSE event
                            // still releases the waiter below.
                            break;
                        }
                        else
                        {
                            // A parse failure, such as an unknown type name, silently ends
                            // processing of the rest of this message's elements; fields already
                            // added stay.
                            try
                            {
                                ////loop through response
                                foreach (Element fieldElement in requestResponse.Elements)
                                {
                                    // Each top-level element is treated as an array in which value
                                    // i is one field's metadata element.
                                    for (int i = 0; i < fieldElement.NumValues; ++i)
                                    {
                                        var fieldInfo = new FieldInfo(fieldElement.GetValueAsElement(i));

                                        // The first occurrence wins: a name already known,
                                        // including every internal field, keeps its existing entry
                                        // and Id.
                                        if (!m_fieldsByName.ContainsKey(fieldInfo.Name))
                                        {
                                            fieldInfo.Id = m_fields.Count;
                                            m_fields.Add(fieldInfo);
                                            m_fieldsByName[fieldInfo.Name] = fieldInfo;
                                            m_fieldsByDisplayName[fieldInfo.DisplayName] = fieldInfo;
                                        }
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    // Set only after the final response, once every part of the reply is in.
                    if (evt.Type == Event.EventType.RESPONSE && responseEvent != null)
                    {
                        responseEvent.Set();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e.Message);
                // Releasing the waiter on failure lets HydrateFromEmsx continue, which then judges
                // the outcome by field count rather than by this error.
                if (responseEvent != null)
                {
                    responseEvent.Set();
                }
            }
        }
        /// <summary>
        /// Metadata from API does not include these items, so we have to create our own internally.
        /// </summary>
        private void HydrateFromInternalData()
        {
            // Runs once from the private constructor, before any server data. These entries take
            // Ids from 0 upward in the order listed, and because HandleResponses skips known
            // names, these definitions win over server metadata.
            Logger.Audit("Preparing to fill up system fields");
            {
                // add trigger
                var fieldInfo1 = new FieldInfo("Action Trigger",
                                               "Action Trigger",
                                               EmsxFieldType.Bool,
                                               Category.System);
                // Only these first three fields get a Description.
                fieldInfo1.Description = Strings.ActionTriggerDesc;
                fieldInfo1.Id = m_fields.Count;
                m_fields.Add(fieldInfo1);
            }
            {
                // add action dimension
                var fieldInfo2 = new FieldInfo("Action",
                                               "Action",
                                               EmsxFieldType.String,
                                               Category.System);
                fieldInfo2.Description = Strings.ActionDesc;
                fieldInfo2.Id = m_fields.Count;
                m_fields.Add(fieldInfo2);
            }
            {
                // add request type dimension
                var fieldInfo3 = new FieldInfo("Request Status",
                                               "Request Status",
                                               EmsxFieldType.String,
                                               Category.System);
                fieldInfo3.Description = Strings.RequestDesc;
                fieldInfo3.Id = m_fields.Count;
                m_fields.Add(fieldInfo3);
            }

            {
                // add ticker
                var fieldInfoTicker = new FieldInfo("EMSX_TICKER",
                                               "Ticker",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription | Category.System);
                // Combining System with the other flags keeps the field required in
                // FieldInfoAdapter, while GetFieldsByCategory still returns it for Order, Route,
                // Input and Subscription.
                fieldInfoTicker.Id = m_fields.Count;
                m_fields.Add(fieldInfoTicker);
            }

            {
                var fieldInfoSequence = new FieldInfo("EMSX_SEQUENCE",
                                               "Sequence Number",
                                               EmsxFieldType.Int32,
                                               Category.System);
                fieldInfoSequence.Id = m_fields.Count;
                m_fields.Add(fieldInfoSequence);
            }
            {
                var fieldInfoRouteNumber = new FieldInfo("EMSX_ROUTE_ID",
                                               "Route Number",
                                               EmsxFieldType.Int32,
                                               Category.System);
                fieldInfoRouteNumber.Id = m_fields.Count;
                m_fields.Add(fieldInfoRouteNumber);
            }

            {
                // add side
                var fieldInfoSide = new FieldInfo("EMSX_SIDE",
                                               "Side",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription | Category.System);
                fieldInfoSide.Id = m_fields.Count;
                m_fields.Add(fieldInfoSide);
            }
            {
                // add ordtype
                var fieldInfoOrderType = new FieldInfo("EMSX_ORDER_TYPE",
                                               "Order Type",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription | Category.System);
                fieldInfoOrderType.Id = m_fields.Count;
                m_fields.Add(fieldInfoOrderType);
            }
            {
                // add amount
                var fieldInfoAmount = new FieldInfo("EMSX_AMOUNT",
                                               "Amount",
                                               EmsxFieldType.Int32,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription | Category.System);
                fieldInfoAmount.Id = m_fields.Count;
                m_fields.Add(fieldInfoAmount);
            }
            {
                // add working
                var fieldInfoWorking = new FieldInfo("EMSX_WORKING",
                                               "Working",
                                               EmsxFieldType.Int32,
                                               Category.Order | Category.Route | Category.Subscription | Category.System);
                fieldInfoWorking.Id = m_fields.Count;
                m_fields.Add(fieldInfoWorking);
            }

            {
                // add rembal
                var fieldInfoRembal = new FieldInfo("EMSX_REMAIN_BALANCE",
                                               "Rembal",
                                               EmsxFieldType.Int32,
                                               Category.Order | Category.Route | Category.Subscription | Category.System);
                fieldInfoRembal.Id = m_fields.Count;
                m_fields.Add(fieldInfoRembal);
            }
            {
                // add tif
                var fieldInfoTIF = new FieldInfo("EMSX_TIF",
                                               "TIF",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription | Category.System);
                fieldInfoTIF.Id = m_fields.Count;
                m_fields.Add(fieldInfoTIF);
            }
            {
                // add broker
                var fieldInfoBroker = new FieldInfo("EMSX_BROKER",
                                               "Broker",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription | Category.System);
                fieldInfoBroker.Id = m_fields.Count;
                m_fields.Add(fieldInfoBroker);
            }
            {
                // add emsx status
                var fieldInfoEMSXStatus = new FieldInfo("EMSX_STATUS",
                                               "EMSX Status",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Subscription | Category.System);
                fieldInfoEMSXStatus.Id = m_fields.Count;
                m_fields.Add(fieldInfoEMSXStatus);
            }

            {
                // add handling instruction
                var fieldInfoHandlingInstruction = new FieldInfo("EMSX_HAND_INSTRUCTION",
                                               "Handling instruction",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription | Category.System);
                fieldInfoHandlingInstruction.Id = m_fields.Count;
                m_fields.Add(fieldInfoHandlingInstruction);
            }

            {
                // add order number, need this to create route for order user created manually.
                var fieldInfoOrderNumber = new FieldInfo("EMSX_TS_ORDNUM",
                                               "Order#",
                                               EmsxFieldType.Int32,
                                               Category.System);
                fieldInfoOrderNumber.Id = m_fields.Count;
                m_fields.Add(fieldInfoOrderNumber);
            }
            {
                // add trader
                var fieldInfoTrader = new FieldInfo("EMSX_TRADER",
                                               "Trader",
                                               EmsxFieldType.String,
                                               Category.Order | Category.Route | Category.Input | Category.Subscription);
                // Trader and Originating Trader lack the System flag, so they are the seeded
                // fields a user can deselect in the picker.
                fieldInfoTrader.Id = m_fields.Count;
                m_fields.Add(fieldInfoTrader);
            }


            // add EMSX_BASKET_NAME
            if (!ApiRegistrySettings.IsDisabledForDRQS68442534.Value)
            {
                // Added only when IsDisabledForDRQS68442534 is false, which changes the seed count
                // and the Id of every later field.
                var fieldInfo = new FieldInfo("EMSX_BASKET_NAME",
                                               "Basket Name",
                                               EmsxFieldType.String,
                                               Category.Input);
                fieldInfo.Id = m_fields.Count;
                m_fields.Add(fieldInfo);
            }

            {
                var fieldInfoOriginateTrader = new FieldInfo("EMSX_ORIGINATE_TRADER",
                                           "Originating Trader",
                                           EmsxFieldType.String,
                                           Category.Order | Category.Route | Category.Input | Category.Subscription);
                fieldInfoOriginateTrader.Id = m_fields.Count;
                m_fields.Add(fieldInfoOriginateTrader);
            }

            {
                // add the necessary data into our hash tables.
                foreach (var fieldInfo in m_fields)
                {
                    // Add throws on a repeated name or display name, so every internal field must
                    // be unique in both. Both maps are filled in one pass after the list is
                    // complete.
                    m_fieldsByDisplayName.Add(fieldInfo.DisplayName, fieldInfo);
                    m_fieldsByName.Add(fieldInfo.Name, fieldInfo);
                }
            }
            Logger.Audit("System fields loaded");
        }

        #region Acess Fields
        /// <summary>
        /// Returns null for an unknown name instead of throwing.
        /// </summary>
        public FieldInfo GetFieldByName(string name)
        {
            if (!m_fieldsByName.ContainsKey(name))
            {
                return null;///shouldn't get here.
            }
            return m_fieldsByName[name];
        }

        /// <summary>
        /// A display name shared by two fields resolves to whichever was inserted last, because
        /// insertions after seeding use the indexer.
        /// </summary>
        public FieldInfo GetFieldByDisplayName(string displayName)
        {
            if (!m_fieldsByDisplayName.ContainsKey(displayName))
            {
                return null;///shouldn't get here.
            }
            return m_fieldsByDisplayName[displayName];
        }

        public FieldInfo[] GetFieldsByCategory(Category category)
        {
            // A field matches only when it has every bit of category. For example, Order|Route
            // returns the ticker, which has both, but not a field with Order alone. A category of
            // zero matches every field.
            return m_fields.Where(fieldInfo => (category == (fieldInfo.Category & category))).ToArray();
        }

        public List<FieldInfo> Fields
        {
            get
            {
                // Returns the live list, not a copy, so callers see later additions.
                return m_fields;
            }
        }

        public Dictionary<string, string> FieldEnumValues
        {
            get
            {
                // Maps element names to comma-separated enumeration values. Empty until
                // HydrateFromEmsx walks request schemas.
                return m_fieldEnumValues;
            }
        }
        #endregion

        #region Singleton
        public static MetaDataManager theMDM
        {
            get
            {
                // Lazy creation under a lock means concurrent first callers share one instance, so
                // the seeding in the constructor runs once per process.
                lock (sm_lockVar)
                {
                    if (sm_theMDM == null)
                    {
                        sm_theMDM = new MetaDataManager();
                    }
                }

                return sm_theMDM;
            }
        }
        #endregion

        #region retrieved fields
        private List<FieldInfo> m_fields = new List<FieldInfo>();
        private Dictionary<string, FieldInfo> m_fieldsByName = new Dictionary<string, FieldInfo>();
        private Dictionary<string, FieldInfo> m_fieldsByDisplayName = new Dictionary<string, FieldInfo>();
        private Dictionary<string, string> m_fieldEnumValues = new Dictionary<string,string>();
        #endregion

        #region singleton
        static MetaDataManager sm_theMDM;
        #endregion

        #region lockVar for singleton
        static string sm_lockVar = "LockVar";
        #endregion

        #region input fields

        /// <summary>
        /// Serves both as the chunk size in GetFieldInfoExtract and as the minimum total field
        /// count that HydrateFromEmsx accepts after the metadata reply.
        /// </summary>
        public const int FIELD_COUNT_THRESHOLD = 50;

        /// <summary>
        /// In milliseconds; bounds the session and service acquisition and each response wait.
        /// </summary>
        public const int MAX_WAIT_TIME = 30000;

        #endregion

        /// <summary>
        /// Shared with the callback thread, and non-null only while HydrateFromEmsx may be waiting
        /// for a reply.
        /// </summary>
        private ManualResetEvent _responseEvent = null;
        /// <summary>
        /// Set by HandleResponses, cleared before the broker probe.
        /// </summary>
        bool errorReceived = false;
    }
}
