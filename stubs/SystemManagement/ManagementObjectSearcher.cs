// Stand-in for System.Management (WMI) on platforms that have no WMI service (Linux under Mono).
// It is not the framework library: it declares only the members UcSystemInfo calls and answers only
// "SELECT * FROM <class> [WHERE <property> = <value>]" for the classes in Win32Classes.cs, read from
// this machine's own state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            Match m = Regex.Match(query, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)(?:\s+WHERE\s+(\w+)\s*=\s*'?([^']*?)'?)?\s*$", RegexOptions.IgnoreCase);
            if (!m.Success)
                throw new NotSupportedException("Query not supported by this stand-in: " + query);
            IEnumerable<ManagementObject> objects = Win32Classes.Get(m.Groups[1].Value);
            if (m.Groups[2].Success)
                objects = objects.Where(o => string.Equals(Convert.ToString(o[m.Groups[2].Value]), m.Groups[3].Value, StringComparison.OrdinalIgnoreCase));
            return new ManagementObjectCollection(objects.ToList());
        }

        public void Dispose()
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(List<ManagementObject> objects)
        {
            this.objects = objects;
        }

        public IEnumerator GetEnumerator()
        {
            return objects.GetEnumerator();
        }
    }

    public class ManagementObject
    {
        private readonly Dictionary<string, object> properties;

        internal ManagementObject(Dictionary<string, object> properties)
        {
            this.properties = new Dictionary<string, object>(properties, StringComparer.OrdinalIgnoreCase);
        }

        // As in WMI, a property without a value on this instance is null and a name the class does
        // not have throws.
        public object this[string propertyName]
        {
            get { return properties[propertyName]; }
        }
    }
}
