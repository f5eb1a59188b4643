// Stand-in server for the market API's EMSX service (//blp/emapisvc and //blp/emapisvc_beta).
// It is no network server: a caller starts it in this process on a host and port, and a Session
// whose options name them reaches it. It serves the field catalogue, the broker codes and the
// request definitions of its data, by default the shipped data file EmsxService.xml.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Bloomberglp.Blpapi
{
    public class StandInServer
    {
        static readonly string[] k_serviceUris = { "//blp/emapisvc", "//blp/emapisvc_beta" };
        static readonly Dictionary<string, StandInServer> sm_running = new Dictionary<string, StandInServer>();

        readonly string m_address;
        readonly XDocument m_data;

        StandInServer(string address, XDocument data)
        {
            m_address = address;
            m_data = data;
        }

        /// <summary>
        /// The shipped data: the field catalogue, broker codes and request definitions.
        /// </summary>
        public static XDocument ShippedData()
        {
            using (Stream stream = typeof(StandInServer).Assembly.GetManifestResourceStream("Stubs.EmsxService.xml"))
            {
                return XDocument.Load(stream);
            }
        }

        public static StandInServer Start(string host, int port)
        {
            return Start(host, port, ShippedData());
        }

        public static StandInServer Start(string host, int port, XDocument data)
        {
            var server = new StandInServer(Address(host, port), data);
            lock (sm_running)
            {
                sm_running[server.m_address] = server;
            }
            return server;
        }

        public void Stop()
        {
            lock (sm_running)
            {
                StandInServer running;
                if (sm_running.TryGetValue(m_address, out running) && running == this)
                {
                    sm_running.Remove(m_address);
                }
            }
        }

        internal static StandInServer Find(string host, int port)
        {
            lock (sm_running)
            {
                StandInServer server;
                sm_running.TryGetValue(Address(host, port), out server);
                return server;
            }
        }

        /// <summary>
        /// Null for a service this server does not hold.
        /// </summary>
        internal Service GetService(string uri)
        {
            if (!k_serviceUris.Contains(uri))
            {
                return null;
            }
            IEnumerable<Operation> operations = m_data.Root.Element("Operations").Elements("Operation")
                .Select(o => new Operation((string)o.Attribute("name"), Definition(o)));
            return new Service(uri, this, operations);
        }

        /// <summary>
        /// A request that leaves a mandatory element unset gets an error reply.
        /// </summary>
        internal Element Answer(Request request)
        {
            SchemaElementDefinition unset = request.Operation.RequestDefinition.TypeDefinition.ElementDefinitions
                .FirstOrDefault(d => d.MinValues > 0 && d.TypeDefinition.IsSimpleType && request.Get(d.Name) == null);
            if (unset != null)
            {
                return Error(1, "Mandatory element " + unset.Name + " is not set.");
            }

            string operation = request.Operation.Name;
            switch (operation)
            {
                case "GetAllFieldMetaData":
                    Element[] fields = m_data.Root.Element("Fields").Elements("Field")
                        .Select(f => new Element("FieldMetaData")
                            .Add(new Element("EMSX_FIELD_NAME", (string)f.Attribute("name")))
                            .Add(new Element("EMSX_DISP_NAME", (string)f.Attribute("display")))
                            .Add(new Element("EMSX_TYPE", (string)f.Attribute("type")))
                            .Add(new Element("EMSX_LEVEL", (int)f.Attribute("level"))))
                        .ToArray();
                    return new Element(operation).Add(new Element("MetaData", fields));
                case "GetBrokers":
                    object[] brokers = m_data.Root.Element("Brokers").Elements("Broker").Select(b => (object)b.Value).ToArray();
                    return new Element(operation).Add(new Element("EMSX_BROKERS", brokers));
            }
            return Error(2, "The stand-in does not carry out " + operation + ".");
        }

        static Element Error(int code, string message)
        {
            return new Element("ErrorInfo")
                .Add(new Element("ERROR_CODE", code))
                .Add(new Element("ERROR_MESSAGE", message));
        }

        /// <summary>
        /// An operation or element of the data: with Element children a complex type, else a
        /// simple one, an enumeration where the data gives its values. An operation's request is
        /// mandatory.
        /// </summary>
        SchemaElementDefinition Definition(XElement node)
        {
            string name = (string)node.Attribute("name");
            XElement enumeration = m_data.Root.Elements("Enumeration").FirstOrDefault(e => (string)e.Attribute("name") == name);
            List<SchemaElementDefinition> elements = node.Elements("Element").Select(Definition).ToList();
            var type = new SchemaTypeDefinition(
                enumeration == null ? null : enumeration.Elements("Value").Select(v => new Constant(v.Value)).ToList(),
                elements.Count > 0 || node.Name == "Operation" ? elements : null);
            return new SchemaElementDefinition(name, (int?)node.Attribute("min") ?? 1, type);
        }

        static string Address(string host, int port)
        {
            return host.ToLowerInvariant() + ":" + port;
        }
    }
}
