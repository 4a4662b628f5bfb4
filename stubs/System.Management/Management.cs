// Stand-in for WMI (System.Management), which only Windows has and Mono leaves unimplemented.
// It answers "SELECT * | a, b FROM Class [WHERE a = value [AND b = value]]" from the JSON machine
// file named by the environment variable WMI_DATA, read at each Get(): an object whose keys are
// class names, each an array of objects holding that class's properties. A class absent from the
// file, or no file, gives no objects. The scope (namespace) is accepted and not used.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace System.Management
{
    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message) { }
    }

    public class ManagementBaseObject : IDisposable
    {
        readonly Dictionary<string, object> _props;
        readonly string[] _selected;

        internal ManagementBaseObject(Dictionary<string, object> props, string[] selected)
        {
            _props = props;
            _selected = selected;
        }

        /// <summary>
        /// Like WMI, a property that the query did not select throws; one that the file leaves out
        /// reads as null.
        /// </summary>
        public object this[string name]
        {
            get
            {
                if (_selected != null && !_selected.Contains(name, StringComparer.OrdinalIgnoreCase))
                    throw new ManagementException("Not found: " + name);
                object v;
                return _props.TryGetValue(name, out v) ? v : null;
            }
        }

        public void Dispose() { }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        readonly List<ManagementBaseObject> _items;

        internal ManagementObjectCollection(List<ManagementBaseObject> items) { _items = items; }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }

        public void Dispose() { }
    }

    public class ManagementObjectSearcher : IDisposable
    {
        static readonly Regex Select = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+(\w+)(?:\s+WHERE\s+(.+?))?\s*$",
            RegexOptions.IgnoreCase | RegexOptions.Singleline);
        static readonly Regex Condition = new Regex(@"^\s*(\w+)\s*=\s*(?:'([^']*)'|""([^""]*)""|(\S+))\s*$");

        readonly string _query;

        public ManagementObjectSearcher(string query) { _query = query; }

        public ManagementObjectSearcher(string scope, string query) : this(query) { }

        public ManagementObjectCollection Get()
        {
            var m = Select.Match(_query);
            if (!m.Success) throw new ManagementException("Invalid query: " + _query);
            string[] selected = m.Groups[1].Value.Trim() == "*" ? null
                : m.Groups[1].Value.Split(',').Select(s => s.Trim()).ToArray();
            var conditions = new List<KeyValuePair<string, string>>();
            if (m.Groups[3].Success)
                foreach (string part in Regex.Split(m.Groups[3].Value, @"\s+AND\s+", RegexOptions.IgnoreCase))
                {
                    var c = Condition.Match(part);
                    if (!c.Success) throw new ManagementException("Invalid query: " + _query);
                    string value = c.Groups[2].Success ? c.Groups[2].Value : c.Groups[3].Success ? c.Groups[3].Value : c.Groups[4].Value;
                    conditions.Add(new KeyValuePair<string, string>(c.Groups[1].Value, value));
                }

            var found = new List<ManagementBaseObject>();
            foreach (var props in Objects(m.Groups[2].Value))
            {
                bool match = conditions.All(c =>
                {
                    object v;
                    return props.TryGetValue(c.Key, out v) && v != null &&
                        string.Equals(Convert.ToString(v, CultureInfo.InvariantCulture), c.Value, StringComparison.OrdinalIgnoreCase);
                });
                if (match) found.Add(new ManagementBaseObject(props, selected));
            }
            return new ManagementObjectCollection(found);
        }

        static IEnumerable<Dictionary<string, object>> Objects(string className)
        {
            string file = Environment.GetEnvironmentVariable("WMI_DATA");
            if (string.IsNullOrEmpty(file) || !File.Exists(file)) yield break;
            var machine = new JavaScriptSerializer { MaxJsonLength = int.MaxValue }.DeserializeObject(File.ReadAllText(file)) as Dictionary<string, object>;
            if (machine == null) yield break;
            // WMI class names are case-insensitive.
            var key = machine.Keys.FirstOrDefault(k => string.Equals(k, className, StringComparison.OrdinalIgnoreCase));
            var list = key == null ? null : machine[key] as object[];
            if (list == null) yield break;
            foreach (var o in list)
            {
                var d = o as Dictionary<string, object>;
                if (d != null) yield return new Dictionary<string, object>(d, StringComparer.OrdinalIgnoreCase);
            }
        }

        public void Dispose() { }
    }
}
