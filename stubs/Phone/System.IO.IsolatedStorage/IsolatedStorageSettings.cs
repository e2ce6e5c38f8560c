// Stand-in for the phone's IsolatedStorageSettings: a dictionary saved to a file in the
// application's isolated store, each value kept with its own type; the phone saves it when the app
// closes.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// This stub has no Count, Keys, Values or Clear. The library's class has them as an
    /// IDictionary&lt;string, object&gt;.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values;

        private IsolatedStorageSettings(Dictionary<string, object> values)
        {
            this.values = values;
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (applicationSettings == null)
                {
                    applicationSettings = new IsolatedStorageSettings(Load());
                }

                return applicationSettings;
            }
        }

        public object this[string key]
        {
            get { return this.values[key]; }
            set { this.values[key] = value; }
        }

        public bool Contains(string key)
        {
            return this.values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            this.values.Add(key, value);
        }

        public bool Remove(string key)
        {
            return this.values.Remove(key);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            object stored;
            if (this.values.TryGetValue(key, out stored) && stored is T)
            {
                value = (T)stored;
                return true;
            }

            value = default(T);
            return false;
        }

        public void Save()
        {
            List<Entry> entries = new List<Entry>();
            List<Type> known = new List<Type>();
            foreach (KeyValuePair<string, object> pair in this.values)
            {
                entries.Add(new Entry { Key = pair.Key, Value = pair.Value });
                if (pair.Value != null && !known.Contains(pair.Value.GetType()))
                {
                    known.Add(pair.Value.GetType());
                }
            }

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream file = store.OpenFile(FileName, FileMode.Create))
            {
                using (XmlWriter writer = XmlWriter.Create(file))
                {
                    writer.WriteStartElement("Settings");
                    writer.WriteStartElement("Types");
                    foreach (Type type in known)
                    {
                        writer.WriteElementString("Type", type.AssemblyQualifiedName);
                    }

                    writer.WriteEndElement();
                    new DataContractSerializer(typeof(List<Entry>), known).WriteObject(writer, entries);
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// The app closes: the settings read so far are saved (unless a save of them by the app is
        /// under way at that moment).
        /// </summary>
        internal static void SaveOnClose()
        {
            if (applicationSettings != null)
            {
                try
                {
                    applicationSettings.Save();
                }
                catch (IsolatedStorageException)
                {
                }
            }
        }

        /// <summary>
        /// Forgets the settings read so far; the next use reads them from the store again (a new start).
        /// </summary>
        public static void Reset()
        {
            applicationSettings = null;
        }

        private static Dictionary<string, object> Load()
        {
            Dictionary<string, object> loaded = new Dictionary<string, object>();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    return loaded;
                }

                using (Stream file = store.OpenFile(FileName, FileMode.Open))
                using (XmlReader reader = XmlReader.Create(file))
                {
                    List<Type> known = new List<Type>();
                    reader.ReadStartElement("Settings");
                    reader.MoveToContent();
                    if (!reader.IsEmptyElement)
                    {
                        reader.ReadStartElement("Types");
                        while (reader.MoveToContent() == XmlNodeType.Element && reader.Name == "Type")
                        {
                            Type type = Type.GetType(reader.ReadElementContentAsString());
                            if (type != null)
                            {
                                known.Add(type);
                            }
                        }

                        reader.ReadEndElement();
                    }
                    else
                    {
                        reader.Read();
                    }

                    List<Entry> entries = (List<Entry>)new DataContractSerializer(typeof(List<Entry>), known).ReadObject(reader);
                    foreach (Entry entry in entries)
                    {
                        loaded[entry.Key] = entry.Value;
                    }
                }
            }

            return loaded;
        }

        [DataContract]
        private class Entry
        {
            [DataMember]
            public string Key { get; set; }

            [DataMember]
            public object Value { get; set; }
        }
    }
}
