// Small working replacement for the market API library's services, requests, schema and
// elements (Bloomberglp.Blpapi): the request definitions a service offers, and the element trees
// that carry the replies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Bloomberglp.Blpapi
{
    public class Service
    {
        readonly Dictionary<string, Operation> m_operations;

        internal Service(string uri, StandInServer server, IEnumerable<Operation> operations)
        {
            Name = uri;
            Server = server;
            m_operations = operations.ToDictionary(o => o.Name);
        }

        internal string Name { get; private set; }

        internal StandInServer Server { get; private set; }

        /// <summary>
        /// Null for an operation the service lacks.
        /// </summary>
        public Operation GetOperation(string name)
        {
            Operation operation;
            return m_operations.TryGetValue(name, out operation) ? operation : null;
        }

        /// <summary>
        /// Throws for an operation the service lacks.
        /// </summary>
        public Request CreateRequest(string operationName)
        {
            Operation operation = GetOperation(operationName);
            if (operation == null)
            {
                throw new ArgumentException("Service " + Name + " has no operation " + operationName + ".");
            }
            return new Request(this, operation);
        }
    }

    public class Operation
    {
        internal Operation(string name, SchemaElementDefinition requestDefinition)
        {
            Name = name;
            RequestDefinition = requestDefinition;
        }

        internal string Name { get; private set; }

        public SchemaElementDefinition RequestDefinition { get; private set; }
    }

    public class Request
    {
        readonly Dictionary<string, string> m_values = new Dictionary<string, string>();

        internal Request(Service service, Operation operation)
        {
            Service = service;
            Operation = operation;
        }

        internal Service Service { get; private set; }

        internal Operation Operation { get; private set; }

        public void Set(string name, string value)
        {
            m_values[name] = value;
        }

        internal string Get(string name)
        {
            string value;
            return m_values.TryGetValue(name, out value) ? value : null;
        }
    }

    public class SchemaElementDefinition
    {
        internal SchemaElementDefinition(string name, int minValues, SchemaTypeDefinition typeDefinition)
        {
            Name = name;
            MinValues = minValues;
            TypeDefinition = typeDefinition;
        }

        public string Name { get; private set; }

        /// <summary>
        /// 1 for a mandatory element, 0 for an optional one.
        /// </summary>
        public int MinValues { get; private set; }

        public SchemaTypeDefinition TypeDefinition { get; private set; }
    }

    /// <summary>
    /// A simple type (with an enumeration of its allowed values, or none), or a complex type of
    /// element definitions.
    /// </summary>
    public class SchemaTypeDefinition
    {
        internal SchemaTypeDefinition(IList<Constant> enumeration, IList<SchemaElementDefinition> elementDefinitions)
        {
            Enumeration = enumeration == null ? null : new ConstantsList(enumeration);
            ElementDefinitions = elementDefinitions;
        }

        public bool IsComplexType { get { return ElementDefinitions != null; } }

        public bool IsSimpleType { get { return !IsComplexType; } }

        public bool IsEnumerationType { get { return Enumeration != null; } }

        public ConstantsList Enumeration { get; private set; }

        public IList<SchemaElementDefinition> ElementDefinitions { get; private set; }
    }

    public class ConstantsList
    {
        internal ConstantsList(IList<Constant> values)
        {
            Values = values;
        }

        public IList<Constant> Values { get; private set; }
    }

    public class Constant
    {
        readonly string m_value;

        internal Constant(string value)
        {
            m_value = value;
        }

        public string GetValueAsString()
        {
            return m_value;
        }
    }

    /// <summary>
    /// A named node of a reply: it holds sub-elements, or values (an array holds several), each
    /// a simple value or an element.
    /// </summary>
    public class Element
    {
        readonly List<Element> m_elements = new List<Element>();
        readonly List<object> m_values = new List<object>();

        internal Element(string name, params object[] values)
        {
            Name = name;
            m_values.AddRange(values);
        }

        internal string Name { get; private set; }

        internal Element Add(Element element)
        {
            m_elements.Add(element);
            return this;
        }

        public IEnumerable<Element> Elements { get { return m_elements; } }

        public int NumValues { get { return m_values.Count; } }

        public bool HasElement(string name)
        {
            return m_elements.Any(e => e.Name == name);
        }

        /// <summary>
        /// Throws for an element it does not hold.
        /// </summary>
        Element GetElement(string name)
        {
            Element element = m_elements.FirstOrDefault(e => e.Name == name);
            if (element == null)
            {
                throw new KeyNotFoundException("Element " + Name + " has no element " + name + ".");
            }
            return element;
        }

        public string GetElementAsString(string name)
        {
            return Convert.ToString(GetElement(name).m_values[0], CultureInfo.InvariantCulture);
        }

        public int GetElementAsInt32(string name)
        {
            return Convert.ToInt32(GetElement(name).m_values[0], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws when that value is not an element.
        /// </summary>
        public Element GetValueAsElement(int index)
        {
            var element = m_values[index] as Element;
            if (element == null)
            {
                throw new InvalidCastException("Value " + index + " of " + Name + " is not an element.");
            }
            return element;
        }
    }
}
