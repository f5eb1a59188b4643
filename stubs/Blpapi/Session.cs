// Small working replacement for the market API library's client (Bloomberglp.Blpapi): a session
// that reaches a stand-in server (StandInServer) started in this process on its host and port,
// opens its services and sends them requests. Events reach the handler in order, on the
// session's own thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Bloomberglp.Blpapi
{
    public delegate void EventHandler(Event eventObject, Session session);

    public class SessionOptions
    {
        public enum ClientModeType
        {
            AUTO
        }

        public string ServerHost { get; set; }
        public int ServerPort { get; set; }
        public ClientModeType ClientMode { get; set; }
        public bool AutoRestartOnDisconnection { get; set; }
        public bool AllowMultipleCorrelatorsPerMsg { get; set; }
    }

    public class Session
    {
        public enum StopOption
        {
            SYNC,
            ASYNC
        }

        readonly SessionOptions m_options;
        readonly EventHandler m_handler;
        readonly BlockingCollection<Event> m_events = new BlockingCollection<Event>();
        readonly Dictionary<string, Service> m_services = new Dictionary<string, Service>();
        readonly Thread m_dispatcher;
        StandInServer m_server;

        public Session(SessionOptions options, EventHandler handler)
        {
            m_options = options;
            m_handler = handler;
            m_dispatcher = new Thread(Dispatch) { IsBackground = true, Name = "Blpapi session" };
            m_dispatcher.Start();
        }

        /// <summary>
        /// Answers SessionStarted when a stand-in server is up at the options' host and port, else
        /// SessionStartupFailure.
        /// </summary>
        public bool StartAsync()
        {
            m_server = StandInServer.Find(m_options.ServerHost, m_options.ServerPort);
            Post(Event.EventType.SESSION_STATUS, m_server != null ? "SessionStarted" : "SessionStartupFailure", null, null);
            return true;
        }

        public bool OpenServiceAsync(string uri, CorrelationID correlationId)
        {
            Service service = m_server == null ? null : m_server.GetService(uri);
            if (service != null)
            {
                lock (m_services)
                {
                    m_services[uri] = service;
                }
            }
            Post(Event.EventType.SERVICE_STATUS, service != null ? "ServiceOpened" : "ServiceOpenFailure", correlationId, null);
            return true;
        }

        /// <summary>
        /// Throws for a service that this session has not opened.
        /// </summary>
        public Service GetService(string uri)
        {
            lock (m_services)
            {
                Service service;
                if (!m_services.TryGetValue(uri, out service))
                {
                    throw new InvalidOperationException("Service " + uri + " is not open.");
                }
                return service;
            }
        }

        /// <summary>
        /// The reply comes whole in one RESPONSE, which closes the request. A null correlationId
        /// gets one made by the session.
        /// </summary>
        public CorrelationID SendRequest(Request request, CorrelationID correlationId)
        {
            if (correlationId == null)
            {
                correlationId = new CorrelationID();
            }
            Element reply = request.Service.Server.Answer(request);
            Post(Event.EventType.RESPONSE, request.Operation.Name, correlationId, reply);
            return correlationId;
        }

        /// <summary>
        /// The stand-in has no data feed: a subscription is accepted and never ticks.
        /// </summary>
        public void Subscribe(List<Subscription> subscriptions)
        {
        }

        public void Cancel(CorrelationID correlationId)
        {
        }

        public void Stop()
        {
            Stop(StopOption.SYNC);
        }

        /// <summary>
        /// Ends with SessionTerminated. SYNC waits until the handler has seen it, unless the
        /// handler itself stops the session. A second stop does nothing.
        /// </summary>
        public void Stop(StopOption option)
        {
            lock (m_events)
            {
                if (m_events.IsAddingCompleted)
                {
                    return;
                }
                m_events.Add(new Event(Event.EventType.SESSION_STATUS, new Message("SessionTerminated", null, null)));
                m_events.CompleteAdding();
            }
            if (option == StopOption.SYNC && Thread.CurrentThread != m_dispatcher)
            {
                m_dispatcher.Join();
            }
        }

        void Post(Event.EventType type, string messageType, CorrelationID correlationId, Element element)
        {
            lock (m_events)
            {
                if (!m_events.IsAddingCompleted)
                {
                    m_events.Add(new Event(type, new Message(messageType, correlationId, element)));
                }
            }
        }

        void Dispatch()
        {
            foreach (Event apiEvent in m_events.GetConsumingEnumerable())
            {
                try
                {
                    m_handler(apiEvent, this);
                }
                catch
                {
                }
            }
        }
    }

    public class Event
    {
        public enum EventType
        {
            SESSION_STATUS,
            SERVICE_STATUS,
            PARTIAL_RESPONSE,
            RESPONSE
        }

        readonly Message[] m_messages;

        internal Event(EventType type, params Message[] messages)
        {
            Type = type;
            m_messages = messages;
        }

        public EventType Type { get; private set; }

        public IEnumerable<Message> GetMessages()
        {
            return m_messages;
        }
    }

    public class Message
    {
        internal Message(string messageType, CorrelationID correlationId, Element element)
        {
            MessageType = messageType;
            CorrelationID = correlationId;
            AsElement = element ?? new Element(messageType);
        }

        public string MessageType { get; private set; }

        public CorrelationID CorrelationID { get; private set; }

        public Element AsElement { get; private set; }
    }

    /// <summary>
    /// Equal by value, so that a reply's ID compares equal to the caller's with ==.
    /// </summary>
    public class CorrelationID
    {
        static long sm_lastInternalValue;

        public CorrelationID(long value)
        {
            Value = value;
        }

        /// <summary>
        /// An ID made by the session: negative, so it never meets a caller's.
        /// </summary>
        internal CorrelationID()
        {
            Value = Interlocked.Decrement(ref sm_lastInternalValue);
        }

        internal long Value { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as CorrelationID;
            return other != null && other.Value == Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public static bool operator ==(CorrelationID left, CorrelationID right)
        {
            return ReferenceEquals(left, null) ? ReferenceEquals(right, null) : left.Equals(right);
        }

        public static bool operator !=(CorrelationID left, CorrelationID right)
        {
            return !(left == right);
        }
    }

    /// <summary>
    /// Passed through to Session.Subscribe; nothing in the panel subscribes.
    /// </summary>
    public class Subscription
    {
    }
}
