// Stand-in for Silverlight's System.Windows.ResourceDictionary: resources by key; a missing key
// reads as null.
using System.Collections.Generic;

namespace System.Windows
{
    public class ResourceDictionary
    {
        private readonly Dictionary<object, object> resources = new Dictionary<object, object>();

        public object this[object key]
        {
            get
            {
                object value;
                return resources.TryGetValue(key, out value) ? value : null;
            }
            set { resources[key] = value; }
        }
    }
}
