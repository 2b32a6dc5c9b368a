/*
 * Keeps a string-keyed map of untyped values behind get, set, contains, remove and clear calls,
 * and renders the whole map as text. The constructor creates the dictionary, which is also a
 * public field, so direct access and the methods read and change the same map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace DravaRen.Data
{
    [Serializable] public class Properties
    {
        public Dictionary<string, object> properties;

        public object Get(string property)
        {
            // An absent key returns null, which looks the same as a key stored with a null value;
            // use Contains to tell the two apart.
            if (!properties.ContainsKey(property))
            {
                return null;
            }
            else
            {
                return properties[property];
            }
        }
        /// <summary>
        /// The value is boxed to object and any existing entry is replaced, so removing then adding
        /// gives the same result as indexer assignment.
        /// </summary>
        public void Set<T>(string property, T value)
        {
            if (!properties.ContainsKey(property))
            {
                properties.Add(property, value);
            }
            else
            {
                properties.Remove(property);
                properties.Add(property, value);
            }
        }
        public bool Contains(string property)
        {
            return properties.ContainsKey(property);
        }
        public bool Remove(string property)
        {
            return properties.Remove(property);
        }
        public void Clear()
        {
            properties.Clear();
        }
        public Properties()
        {
            this.properties = new Dictionary<string, object>();
        }
        public override string ToString()
        {

            StringBuilder sb = new StringBuilder();

            sb.Append("[Properties:{");
            // Output follows dictionary enumeration order, and every pair is followed by a comma:
            // keys a=1 and b=x give "[Properties:{a=1,b=x,}]". A null value appends nothing after
            // the "=".
            foreach (KeyValuePair<string, object> item in properties)
            {
                sb.Append(item.Key);
                sb.Append("=");
                sb.Append(item.Value);
                sb.Append(",");
            }
            sb.Append("}]");
            return sb.ToString();

        }
    }
}
