using System.Collections.Generic;
using System.Linq;
using System.Web;
using Tools.Utilities.Util;

namespace Archive.Data
{
    /// <summary>
    /// Represents an object address.
    /// <para>The format of an object address is 'typ://s.p/pth?qur' or 's.p/pth?qur' or 's/pth'</para>
    /// <para><c>typ</c> = object type; for instance, "doc" = document and "rec" = record.</para>
    /// <para><c>s</c> = storage unit id; this identifies the storage unit in which the object resides, for instance a ZIP archive.</para>
    /// <para><c>p</c> = storage part id; an object may be stored in several parts, for instance as multiple pages in a PDF or ZIP file.</para>
    /// <para><c>pth</c> = object path; references the object within its storage part.</para>
    /// <para><c>qur</c> = query string; contains user defined key-value pairs.</para>
    /// <para>This class implements the IDictionary interface to provide easy access to the query strings.</para>
    /// </summary>
    public class ObjectUri : IDictionary<string, string>
    {
        public string Type { get; set; }
        
        public string StorageId { get; set; }
        
        public string StoragePartId { get; set; }
        
        private string path;
        public string Path
        {
            get
            {
                return path;
            }
            set
            {
                // Stored normalized: the setter prefixes '/', turns backslashes into slashes and
                // collapses double slashes. So "a\b" becomes "/a/b", "/a" (via "//a") stays "/a",
                // an empty string becomes "/", and null stays null.
                path = value != null ? ("/" + value.Replace('\\', '/')).Replace("//", "/") : null;
            }
        }

        public string File
        {
            get
            {
                // Text after the last '/'. A path always begins with '/', so "/a/b.pdf" gives
                // "b.pdf" and "/" gives an empty string; a null path gives null.
                return path?.Substring(path.LastIndexOf('/') + 1);
            }
        }

        private string query;
        public string Query
        {
            get
            {
                return query;
            }
            set
            {
                query = value;
                // Dropping the cached dictionary makes the next dictionary access decode the new
                // query text.
                queryStringDictionary = null;
            }
        }

        public string Id
        {
            get
            {
                string val;
                // Reads the "id" query key. The setter goes through the indexer, so it rewrites
                // the whole Query in sorted, encoded form.
                return TryGetValue("id", out val) ? val : null;
            }
            set
            {
                this["id"] = value;
            }
        }

        private Dictionary<string, string> queryStringDictionary;
        /// <summary>
        /// Built on first access from the current query text and kept until Query is set again.
        /// </summary>
        private IDictionary<string, string> QueryStringDictionary => queryStringDictionary = queryStringDictionary ?? GetQueryStringDictionary();

        public string Uri
        {
            get
            {
                return ToString();
            }
            set
            {
                // Setting Uri replaces every part, the query included, with what is parsed from
                // the new text.
                ParseUri(value);
            }
        }

        public ObjectUri(string objectUri = null, string path = null, string id = null)
        {
            ParseUri(objectUri);

            // The path and id arguments override what was parsed. Setting id re-encodes and sorts
            // the whole query.
            if (path != null)
            {
                Path = path;
            }

            if (id != null)
            {
                Id = id;
            }
        }

        /// <summary>
        /// Copies by formatting the given address and parsing the result, so objectUri must not be
        /// null.
        /// </summary>
        public ObjectUri(ObjectUri objectUri, string path = null, string id = null) : this(objectUri.Uri, path, id)
        {
        }

        private void ParseUri(string objectUri)
        {
            // This goes through the Path and Query setters, which also clears the cached
            // dictionary. The steps below assign the path and query fields directly, so a parsed
            // path keeps its backslashes and double slashes, and the query text is kept exactly as
            // given.
            Type = StorageId = StoragePartId = Path = Query = null;

            if (objectUri != null)
            {
                var index = objectUri.IndexOf("://");
                if (index > -1)
                {
                    Type = objectUri.Substring(0, index);
                    objectUri = objectUri.Substring(index + 3);
                }

                index = objectUri.IndexOf('?');
                if (index > -1)
                {
                    query = objectUri.Substring(index + 1);
                    objectUri = objectUri.Substring(0, index);
                }

                index = objectUri.IndexOf('/');
                if (index > -1)
                {
                    path = objectUri.Substring(index);
                    objectUri = objectUri.Substring(0, index);
                }

                // Splits at the first dot, so "1.2.3" gives storage "1" and part "2.3". An empty
                // remainder gives an empty StorageId rather than null.
                index = objectUri.IndexOf('.');
                if (index > -1)
                {
                    StorageId = objectUri.Substring(0, index);
                    StoragePartId = objectUri.Substring(index + 1);
                }
                else
                {
                    StorageId = objectUri;
                }
            }
        }

        public ObjectUri Clone(string path = null, string id = null)
        {
            return new ObjectUri(this, path, id);
        }

        public ObjectUri GetStoragePartUri(string storagePartId = null)
        {
            var storagePartUri = Clone();
            // The type, storage id, part id and query are kept; only the path is dropped.
            storagePartUri.Path = null;
            if (storagePartId != null)
            {
                storagePartUri.StoragePartId = storagePartId;
            }
            return storagePartUri;
        }

        public ObjectUri GetParentObjectUri()
        {
            var parentObjectUri = Clone();
            // With a path, the parent is cut at the last '/': "/a/b" gives "/a", and "/a" gives an
            // empty string that the Path setter turns into "/", so the root maps to itself.
            // Without a path, the parent is the storage unit, so "12.3" becomes "12".
            if (path != null)
            {
                int index = path.LastIndexOf('/');
                parentObjectUri.Path = index > -1 ? path.Substring(0, index) : null;
            }
            else
            {
                parentObjectUri.StoragePartId = null;
            }
            return parentObjectUri;
        }

        public ObjectUri GetChildObjectUri(string path)
        {
            // Joins with '/' and normalizes slashes: a current path "/a" plus "b\c" gives
            // "/a/b/c". Without a current path, the child is passed as is and the Path setter
            // normalizes it.
            return Clone((this.path != null) ? (this.path + "/" + path.Replace('\\', '/')).Replace("//", "/") : path);
        }

        public bool IsEqual(ObjectUri objectUri)
        {
            // Compares the formatted strings while ignoring case. Two addresses with the same
            // query pairs in a different order therefore compare unequal. A query rewritten by a
            // dictionary edit is always sorted by key.
            return (objectUri == null) ? false : string.Equals(Uri, objectUri.Uri, System.StringComparison.OrdinalIgnoreCase);
        }

        private Dictionary<string, string> GetQueryStringDictionary()
        {
            var dict = new Dictionary<string, string>();
            if (query != null)
            {
                // ParseQueryString decodes the values, and repeated keys come back joined with
                // commas. A key with no "=" shows up under a null key, kept here under the empty
                // key.
                var nameValueCollection = HttpUtility.ParseQueryString(query);

                foreach (var key in nameValueCollection.AllKeys)
                {
                    dict[key ?? ""] = nameValueCollection[key];
                }
            }
            return dict;
        }

        private void SetQuery()
        {
            // Pairs with null values are left out, so setting a key to null removes it from the
            // query text. Because Query then resets the cache, the key also disappears from the
            // dictionary. If no pairs remain, Query becomes null. Example: {b: "x y", a: "1"}
            // gives "a=1&b=x+y".
            var queryPairs = QueryStringDictionary.Where(k => k.Value != null).OrderBy(k => k.Key);
            Query = queryPairs.Any() ? string.Join("&", queryPairs.Select(k => HttpUtility.UrlEncode(k.Key) + "=" + HttpUtility.UrlEncode(k.Value))) : null;
        }

        public override string ToString()
        {
            // Returns null only when every part is null and the query is blank. Otherwise null
            // parts contribute nothing, so an address holding only storage id "12" formats as
            // "12".
            return Type == null && StorageId == null && StoragePartId == null && path == null && string.IsNullOrWhiteSpace(query) ?
                null :
                (Type != null ? Type + "://" : "") +
                StorageId +
                (StoragePartId != null ? "." + StoragePartId : "") +
                path +
                (string.IsNullOrWhiteSpace(query) ? "" : "?" + query);
        }

        // IDictionary implementation below

        public void Add(string key, string value)
        {
            // Dictionary.Add throws when the key already exists. A successful add rewrites Query.
            QueryStringDictionary.Add(key, value);
            SetQuery();
        }

        public bool ContainsKey(string key)
        {
            return QueryStringDictionary.ContainsKey(key);
        }

        public ICollection<string> Keys
        {
            get
            {
                // This is a view of the cached dictionary as it stands now. After any edit the
                // cache is rebuilt from the query text, so this view is no longer the one later
                // reads use.
                return QueryStringDictionary.Keys;
            }
        }

        public bool Remove(string key)
        {
            // Query is rewritten only when a key was actually removed.
            var removed = QueryStringDictionary.Remove(key);
            if (removed)
            {
                SetQuery();
            }
            return removed;
        }

        public bool TryGetValue(string key, out string value)
        {
            return QueryStringDictionary.TryGetValue(key, out value);
        }

        public ICollection<string> Values
        {
            get
            {
                return QueryStringDictionary.Values;
            }
        }

        public string this[string key]
        {
            get
            {
                return QueryStringDictionary[key];
            }
            set
            {
                // Adds or replaces the key, then rewrites Query. A null value drops the key, as
                // described at SetQuery.
                QueryStringDictionary[key] = value;
                SetQuery();
            }
        }

        public void Add(KeyValuePair<string, string> item)
        {
            QueryStringDictionary.Add(item);
            SetQuery();
        }

        public void Clear()
        {
            QueryStringDictionary.Clear();
            // Clearing leaves no pairs, so Query becomes null.
            SetQuery();
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            return QueryStringDictionary.Contains(item);
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            QueryStringDictionary.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get
            {
                return QueryStringDictionary.Count;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return QueryStringDictionary.IsReadOnly;
            }
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            var removed = QueryStringDictionary.Remove(item);
            if (removed)
            {
                SetQuery();
            }
            return removed;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return QueryStringDictionary.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)QueryStringDictionary).GetEnumerator();
        }
    }
}
