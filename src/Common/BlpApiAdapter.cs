/*
 * Keeps one Bloomberg API session open to a single service and reconnects it by itself, so callers
 * only ask whether it is connected and then send requests or subscriptions. A one-shot timer
 * drives a state machine: Disconnected starts a session, the SessionStarted event moves it on to
 * open the service, and ServiceOpened makes it Connected. A failure or termination event goes back
 * to Disconnected, which stops the session and re-arms the timer for another try 20 seconds later.
 * Callers block on a manual-reset event that is set only on connection or disposal. The optional
 * delegate receives every other event, plus null-event notices when the connection is made or
 * lost.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Bloomberglp.Blpapi;

namespace Talrotro.EMSX.ControlPanel.Common
{
    public class BlpApiAdapter
    {
        /// <summary>
        /// The timer fires once, 50 ms after construction, and runs StartSession through the
        /// Disconnected state; after that the state machine decides when it fires again.
        /// </summary>
        public BlpApiAdapter(string apiServiceURI, BlpApiAdapterDelegate connectorDelegate)
        {
            _apiServiceURI = apiServiceURI;
            _connectorDelegate = connectorDelegate;

            _connectionState = ApiConnectionStateDisconnected.Instance;

            _connectTimer = new Timer(ConnectTimerCallback, this, 50, Timeout.Infinite);                           //Start the timer
        }

        /// <summary>
        /// Topic for a trade-mode user subscription, e.g. ("//svc", 42) gives
        /// "//svc/user/42?mode=Trade".
        /// </summary>
        public static string BuildSubscriptionTopicString(string apiServiceId, int uuid)
            { return String.Format("{0}/user/{1}?mode=Trade", apiServiceId, uuid); }

        /// <summary>
        /// The counter is static, so every adapter in the process shares it and each read yields a
        /// new value (1, 2, 3, ...). Interlocked keeps values unique when timer and event threads
        /// read it at the same time.
        /// </summary>
        public static CorrelationID NextServiceCorrID
        {
            get { return new CorrelationID(Interlocked.Increment(ref _currentCorrIDValue)); }
        }

        /// <summary>
        /// Same startup as the other constructor but with no delegate, so CallConnectorDelegate
        /// returns at once and no events are forwarded.
        /// </summary>
        public BlpApiAdapter(string apiServiceURI)
        {
            _apiServiceURI = apiServiceURI;

            _connectionState = ApiConnectionStateDisconnected.Instance;

            _connectTimer = new Timer(ConnectTimerCallback, this, 50, Timeout.Infinite);                           //Start the timer
        }

        /// <summary>
        /// Shared by every adapter. AutoRestartOnDisconnection is off, so after a drop the
        /// reconnect comes only from this class's timer and state machine.
        /// </summary>
        private static readonly SessionOptions _sessionOptions = new SessionOptions
        {
            ServerHost = "localhost", 
            ServerPort = 8194,
            ClientMode = SessionOptions.ClientModeType.AUTO,
            AutoRestartOnDisconnection = false,
            AllowMultipleCorrelatorsPerMsg = false,
        }; 

        /// <summary>
        /// Waits up to the timeout for the connection, then looks up the service by the URI given
        /// to the constructor. Returns false with a null service when the wait fails.
        /// </summary>
        public bool TryGetApiService(int timeoutMilliseconds, out Service apiServiceOut)
        {
            Session apiSession;

            if (!TryGetApiSession(timeoutMilliseconds, out apiSession))
            {
                apiServiceOut = null;
                return false;
            }

            apiServiceOut = apiSession.GetService(_apiServiceURI);
            return true;
        }

        public string ServiceURI { get { return _apiServiceURI; } }

        /// <summary>
        /// The event is reset on every Disconnect, so the wait lasts only until the next
        /// ServiceOpened or Dispose. IsConnected is checked again after the wait because Dispose
        /// also sets the event to release waiters, and a disposed adapter reports not connected.
        /// </summary>
        public bool WaitForConnection(int timeoutMilliseconds)
        {
            if (IsConnected)
                return true;

            if (!_serviceOpenedManualResetEvent.WaitOne(timeoutMilliseconds))
                return false;

            return IsConnected;
        }

        public bool TryGetApiSession(int timeoutMilliseconds, out Session apiSessionOut)
        {
            if (WaitForConnection(timeoutMilliseconds))
            {
                apiSessionOut = _apiSession;
                return true;
            }

            apiSessionOut = null;
            return false;
        }
  
        public bool TrySubscribe(int timeoutMilliseconds, out Session apiSessionOut)
        {
            TryGetApiSession(timeoutMilliseconds, out apiSessionOut);

            apiSessionOut = null;
            return false;
        }

        /// <summary>
        /// Returns null instead of throwing when not connected; the service is looked up again on
        /// each call from the current session.
        /// </summary>
        public Request CreateRequest(string requestName)
        {
            if (!IsConnected)
                return null;

            Service apiService = _apiSession.GetService(_apiServiceURI);
            return apiService.CreateRequest(requestName);
        }

        public bool TryCreateRequest(string requestName, out Request newRequestOut)
        {
            newRequestOut = CreateRequest(requestName);
            return (newRequestOut != null);
        }

        /// <summary>
        /// Unlike CreateRequest, this throws when not connected, so a request built before a drop
        /// fails loudly here. The correlation ID comes back from the session so the reply can be
        /// matched.
        /// </summary>
        public CorrelationID SendRequest(Request request, CorrelationID corrId)
        {
            if (!IsConnected)
                throw new ApplicationException(String.Format("BlpApiAdapter.SendRequest - failed, ApiService: {0} is not available.", _apiServiceURI));

            return _apiSession.SendRequest(request, corrId);
        }

        public void SendSubscriptionRequest(List<Subscription> subList)
        {
            if (!IsConnected)
                throw new ApplicationException(String.Format("BlpApiAdapter.SendSubscription - failed, ApiService: {0} is not available.", _apiServiceURI));

            _apiSession.Subscribe(subList);
        }
        public void SendCancelSubscription(CorrelationID corrID)
        {
            if (!IsConnected)
                throw new ApplicationException(String.Format("BlpApiAdapter.SendCancelSubscription - failed, ApiService: {0} is not available.", _apiServiceURI));
            _apiSession.Cancel(corrID);
        }


        /// <summary>
        /// Non-throwing form of SendSubscriptionRequest: a missing connection or any exception from
        /// Subscribe gives false.
        /// </summary>
        public bool TrySendSubscriptionRequest(List<Subscription> subList)
        {
            if (!IsConnected)
                return false;
            try
            {
                _apiSession.Subscribe(subList);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool TrySendCancelSubscription(CorrelationID corrID)
        {
            if (!IsConnected)
                return false;
            try
            {
                _apiSession.Cancel(corrID);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// _isDisposed is an int flag (0 or 1) so that Dispose can change it atomically with
        /// Interlocked.CompareExchange.
        /// </summary>
        public bool IsDisposed { get { return 0 != _isDisposed; } }

        /// <summary>
        /// Connected only while not disposed and while the state is the Connected singleton; the
        /// states are compared by reference.
        /// </summary>
        public bool IsConnected
        {
            get { return !IsDisposed && ApiConnectionStateConnected.Instance == _connectionState; }
        }

        /// <summary>
        /// Disposes the adapter.
        /// </summary>
        public void Dispose()
        {
            //If already disposed, just return
            if (0 != Interlocked.CompareExchange(ref _isDisposed, 1, 0))
                return;

            // Only the first caller gets here, because CompareExchange turns 0 into 1 just once.
            Dispose(true);
        }

        private void Dispose(Boolean isDisposing)
        {
            if (isDisposing)
            {
                // Set first so that any thread blocked in WaitForConnection wakes up and sees
                // IsConnected false.
                _serviceOpenedManualResetEvent.Set();

                if (_apiSession != null)
                {
                    try
                    {
                        _apiSession.Stop();
                    }
                    catch { }
                }

                _connectTimer.Dispose();

                GC.SuppressFinalize(this);
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread each time the timer fires. What happens depends on the
        /// current state: only Disconnected reacts to StartSession.
        /// </summary>
        private void ConnectTimerCallback(Object state)
        {
            if (IsDisposed)
                return;

            _connectionState.StartSession(this);
        }

        private void DisposeApiSession()
        {
            if (_apiSession != null)
            {
                try
                {
                    _apiSession.Stop();
                }
                catch { }
            }
        }

        /// <summary>
        /// Delegate exceptions are swallowed so that a failing client handler can't break the API
        /// event thread or the reconnect logic.
        /// </summary>
        private void CallConnectorDelegate(Event apiEvent, BlpApiAdapterDelegateStatus newStatus)
        {
            if (_connectorDelegate == null)
                return;

            if (IsDisposed)
                return;

            try
            {
                _connectorDelegate(apiEvent, newStatus);
            }
            catch { }
        }

        /// <summary>
        /// Stops the timer first so it can't fire again during the start. Then any earlier session
        /// is stopped and replaced by a new one whose events go to BlpApiEventHandler.
        /// </summary>
        private void StartSession()
        {
            if (IsDisposed)
                return;

            try
            {
                ResetTimer(Timeout.Infinite);

                DisposeApiSession();

                _apiSession = new Session(_sessionOptions, BlpApiEventHandler);

                // The state is set before StartAsync because the SessionStarted or
                // SessionStartupFailure event may arrive at once, and it must find
                // StartingSession, the only state that accepts OpenService.
                ChangeApiConnectionState(ApiConnectionStateStartingSession.Instance);

                _apiSession.StartAsync();
            }
            catch
            {
                // Any failure while creating or starting goes through the current state's
                // Disconnect, which in the active states schedules the next retry.
                _connectionState.Disconnect(this);
            }
        }
        /// <summary>
        /// Reached from StartingSession after SessionStarted. A new correlation ID is stored before
        /// the open, so ProcessServiceStatusEvent can match replies to this attempt only.
        /// </summary>
        private void OpenService()
        {
            if (IsDisposed)
                return;

            ChangeApiConnectionState(ApiConnectionStateOpeningService.Instance);

            try
            {
                _currentServiceCorrID = NextServiceCorrID;
                _apiSession.OpenServiceAsync(_apiServiceURI, _currentServiceCorrID);
            }
            catch (Exception)
            {
                _connectionState.Disconnect(this);
            }
        }

        /// <summary>
        /// Shared failure path for every active state: go back to Disconnected, make waiters block
        /// again, stop the session without waiting, tell the client, and try again after
        /// _connectRetryInterval (20 s).
        /// </summary>
        private void Disconnect()
        {
            if (IsDisposed)
                return;

            ChangeApiConnectionState(ApiConnectionStateDisconnected.Instance);
            _serviceOpenedManualResetEvent.Reset();

            if (_apiSession != null)
            {
                try
                {
                    _apiSession.Stop(Session.StopOption.ASYNC);
                }
                catch (Exception)
                {
                }
            }

            // A null event with Disconnected status is how a client learns the connection was
            // lost, since no API event carries it here.
            CallConnectorDelegate(null, BlpApiAdapterDelegateStatus.Disconnected);     //Pass a null to it so the client can treat it as Disconnected

            ResetTimer((int)_connectRetryInterval.TotalMilliseconds);
        }

        /// <summary>
        /// Reached only from OpeningService. The state changes before the event is set, so a
        /// released waiter sees IsConnected true.
        /// </summary>
        private void SetConnected()
        {
            if (IsDisposed)
                return;

            ChangeApiConnectionState(ApiConnectionStateConnected.Instance);
            _serviceOpenedManualResetEvent.Set();

            CallConnectorDelegate(null, BlpApiAdapterDelegateStatus.NewConnection);
        }

        /// <summary>
        /// Always one-shot, with period Infinite. Exceptions are swallowed because the timer may
        /// already be disposed when a late event calls this.
        /// </summary>
        private void ResetTimer(int dueTime)
        {
            try
            {
                _connectTimer.Change(dueTime, Timeout.Infinite);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The lock keeps the compare and the assignment together, so two threads can't interleave
        /// a change. Setting the same state again does nothing.
        /// </summary>
        private void ChangeApiConnectionState(ApiConnectionState newState)
        {
            if (IsDisposed)
                return;

            lock (_connectionStateLock)
            {
                if (newState == _connectionState)
                    return;

                _connectionState = newState;
            }
        }

        /// <summary>
        /// Session and service status events drive the state machine. Every other event type goes
        /// to the client delegate tagged as Connected.
        /// </summary>
        private void BlpApiEventHandler(Event e, Session s)
        {
            if (IsDisposed)
                return;

            switch (e.Type)
            {
                case Event.EventType.SESSION_STATUS:
                    ProcessSessionStatusEvent(e);
                    break;

                case Event.EventType.SERVICE_STATUS:
                    ProcessServiceStatusEvent(e);
                    break;

                default:
                    CallConnectorDelegate(e, BlpApiAdapterDelegateStatus.Connected);
                    break;
            }
        }

        /// <summary>
        /// Message types are matched by name, ignoring case. The first message that matches a known
        /// type decides the transition and ends the loop; other messages are skipped.
        /// </summary>
        private void ProcessSessionStatusEvent(Event e)
        {
            foreach (var m in e.GetMessages())
            {
                if ((String.Compare(m.MessageType.ToString(), "SessionStartupFailure", true) == 0) ||
                    (String.Compare(m.MessageType.ToString(), "SessionTerminated", true) == 0))
                {
                    _connectionState.Disconnect(this);
                    return;
                }
                else if (String.Compare(m.MessageType.ToString(), "SessionStarted", true) == 0)
                {
                    _connectionState.OpenService(this);
                    return;
                }
            }
        }

        private void ProcessServiceStatusEvent(Event e)
        {
            // Only messages carrying the correlation ID of the latest OpenService are looked at,
            // so replies from an earlier, abandoned attempt can't change the state.
            foreach (var m in e.GetMessages().Where(x => x.CorrelationID == _currentServiceCorrID))
            {
                if (String.Compare(m.MessageType.ToString(), "ServiceOpened", true) == 0)
                {
                    _connectionState.SetConnected(this);
                    return;
                }
                else if (String.Compare(m.MessageType.ToString(), "ServiceOpenFailure", true) == 0)
                {
                    _connectionState.Disconnect(this);
                    return;
                }
            }
        }

        #region Embedded Classes

        /// <summary>
        /// Base of the singleton states. A method that a state doesn't override goes to
        /// ProcessInvalidState and leaves the adapter unchanged; for example, SetConnected while
        /// Disconnected does nothing.
        /// </summary>
        private class ApiConnectionState
        {
            public virtual void StartSession(BlpApiAdapter BlpApiAdapter)
            {
                ProcessInvalidState("StartSession");
            }

            public virtual void OpenService(BlpApiAdapter BlpApiAdapter)
            {
                ProcessInvalidState("OpenService");
            }

            public virtual void SetConnected(BlpApiAdapter BlpApiAdapter)
            {
                ProcessInvalidState("SetConnected");
            }

            public virtual void Disconnect(BlpApiAdapter BlpApiAdapter)
            {
                ProcessInvalidState("Disconnect");
            }

            static private void ProcessInvalidState(String methodName)
            {
                String msg = String.Format("ApiConnectionState.{0} Invalid state.", methodName);
            }
        }

        /// <summary>
        /// Reacts only to StartSession, which the connect timer triggers.
        /// </summary>
        private class ApiConnectionStateDisconnected : ApiConnectionState
        {
            static public ApiConnectionStateDisconnected Instance { get { return _instance; } }

            private ApiConnectionStateDisconnected() {}

            public override void StartSession(BlpApiAdapter BlpApiAdapter)
            {
                BlpApiAdapter.StartSession();
            }

            static private readonly ApiConnectionStateDisconnected _instance = new ApiConnectionStateDisconnected();
        }

        /// <summary>
        /// After StartSession: waits for SessionStarted, which opens the service, or for a failure,
        /// which disconnects.
        /// </summary>
        private class ApiConnectionStateStartingSession : ApiConnectionState
        {
            static public ApiConnectionStateStartingSession Instance { get { return _instance; } }

            private ApiConnectionStateStartingSession() {}

            public override void OpenService(BlpApiAdapter BlpApiAdapter)
            {
                BlpApiAdapter.OpenService();
            }

            public override void Disconnect(BlpApiAdapter BlpApiAdapter)
            {
                BlpApiAdapter.Disconnect();
            }

            static private readonly ApiConnectionStateStartingSession _instance = new ApiConnectionStateStartingSession();
        }

        /// <summary>
        /// Waits for ServiceOpened, which connects, or ServiceOpenFailure, which disconnects. A
        /// repeated SessionStarted is ignored here.
        /// </summary>
        private class ApiConnectionStateOpeningService : ApiConnectionState
        {
            static public ApiConnectionStateOpeningService Instance { get { return _instance; } }
            private ApiConnectionStateOpeningService() {}

            public override void Disconnect(BlpApiAdapter BlpApiAdapter)
            {
                BlpApiAdapter.Disconnect();
            }

            public override void SetConnected(BlpApiAdapter BlpApiAdapter)
            {
                BlpApiAdapter.SetConnected();
            }

            static private readonly ApiConnectionStateOpeningService _instance = new ApiConnectionStateOpeningService();
        }

        /// <summary>
        /// Only a loss of connection leaves this state.
        /// </summary>
        private class ApiConnectionStateConnected : ApiConnectionState
        {
            static public ApiConnectionStateConnected Instance { get { return _instance; } }
            private ApiConnectionStateConnected() {}

            public override void Disconnect(BlpApiAdapter BlpApiAdapter)
            {
                BlpApiAdapter.Disconnect();
            }

            static private readonly ApiConnectionStateConnected _instance = new ApiConnectionStateConnected();
        }
        #endregion    //Embedded Classes

        #region Member Variables

        /// <summary>
        /// Starts unset, is set by SetConnected and Dispose, and is reset by Disconnect.
        /// WaitForConnection blocks on it.
        /// </summary>
        private ManualResetEvent _serviceOpenedManualResetEvent = new ManualResetEvent(false);

        private Timer _connectTimer;
        /// <summary>
        /// Delay between a disconnect and the next session start: 20 seconds.
        /// </summary>
        private TimeSpan _connectRetryInterval = new TimeSpan(0, 0, 20);

        private String _apiServiceURI;

        private object _connectionStateLock = new object();
        /// <summary>
        /// Always holds one of the four singleton state instances and is changed only through
        /// ChangeApiConnectionState.
        /// </summary>
        private ApiConnectionState _connectionState;

        private BlpApiAdapterDelegate _connectorDelegate;

        private int _isDisposed;

        /// <summary>
        /// Correlation ID of the most recent OpenServiceAsync; service status messages carrying
        /// other IDs are ignored.
        /// </summary>
        private CorrelationID _currentServiceCorrID;
        private static int _currentCorrIDValue;

        private Session _apiSession;

        #endregion   //member variables
    }    //class BlpApiAdapter
}
