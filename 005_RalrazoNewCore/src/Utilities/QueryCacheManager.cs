using Ralrazo.NewCore.Logging;
using System;
using System.IO;
using System.Linq;

namespace Ralrazo.NewCore.Utilities
{
    /// <summary>
    /// This class manages storing and retrieval of web query results. The storing can be raw, parsed or JSON/data contract format.
    /// However, the latter two can tend to purely local caching since the publicly accessible Ralrazo api doesn't send back the right header info.
    /// Attempts to protect against storage corruption and multi-thread access, although since the storage is not serialised to JSON, this has to be checked
    /// at each get/set. Note there are very specific requirements for this storage - any key strings must not contain '/' and other file URL separator characters since
    /// these are used are the file paths.
    /// </summary>
    public class QueryCacheManager
    {
        /// <summary>
        /// Folder in the local storage that holds the cached data.
        /// </summary>
        private const string DataCacheLocation = "DataCache";

        /// <summary>
        /// Singleton instance.
        /// </summary>
        private static QueryCacheManager instance;

        /// <summary>
        /// The local storage used for caching.
        /// </summary>
        private static ILocalStorage storeAccess;

        /// <summary>
        /// Object for guarded access in the singleton class.
        /// </summary>
        private readonly object guardObject;

        /// <summary>
        /// Prevents a default instance of the <see cref="QueryCacheManager" /> class from being created.
        /// </summary>
        private QueryCacheManager()
        {
            this.guardObject = new object();
        }

        /// <summary>
        /// Gets the singleton instance of this cache query class.
        /// </summary>
        /// <value>
        /// The instance value.
        /// </value>
        public static QueryCacheManager Instance
        {
            get
            {
                // The instance is created on first use and never replaced.
                if (QueryCacheManager.instance == null)
                {
                    QueryCacheManager.instance = new QueryCacheManager();
                }

                return QueryCacheManager.instance;
            }
        }

        /// <summary>
        /// Initialises the path to the data caching store.
        /// </summary>
        public static void Initialise(ILocalStorage store)
        {
            // A second call replaces the store and is only logged. This must be called before any
            // instance method, since they all use storeAccess.
            if (QueryCacheManager.storeAccess != null)
            {
                Logger.Info("Setting store interface a second time");
            }
            QueryCacheManager.storeAccess = store;
        }

        /// <summary>
        /// Duplicate a stream as efficiently as possible.
        /// </summary>
        public static MemoryStream DuplicateStream(Stream incommingStream)
        {
            var ms = new MemoryStream();
            var bytes = new byte[2 * 1024];
            int readBytes = 0;

            var totalSize = 0;

            do
            {
                // The copy is complete only when Read returns 0. A short read is not treated as
                // the end. The source is left at its end position.
                readBytes = incommingStream.Read(bytes, 0, bytes.Length);
                ms.Write(bytes, 0, readBytes);
                totalSize += readBytes;
            }
            while (readBytes > 0);

            ms.SetLength(totalSize);
            // The copy is rewound so the caller reads from its first byte.
            ms.Position = 0;

            return ms;
        }

        /// <summary>
        /// Convert a simple string to a stream.
        /// </summary>
        /// <param name="str">String to convert.</param>
        /// <returns>The stream version of the input string.</returns>
        public static Stream StringToStream(string str)
        {
            var ms = new MemoryStream();
            var sw = new StreamWriter(ms);

            sw.Write(str);
            sw.Flush();
            ms.Position = 0;

            return ms;
        }

        public static bool CompareStreams(Stream stream1, Stream stream2)
        {
            var different = false;

            var bytes1 = new byte[2 * 1024];
            var bytes2 = new byte[2 * 1024];

            int read1 = 0;
            int read2 = 0;

            // Both streams are rewound, so they must be seekable and are compared from their first
            // byte regardless of earlier reads.
            stream1.Position = 0;
            stream2.Position = 0;

            do
            {
                read1 = stream1.Read(bytes1, 0, bytes1.Length);
                read2 = stream2.Read(bytes2, 0, bytes2.Length);

                if (read1 != read2)
                {
                    different = true;
                    break;
                }

                for (int i = 0; i < read1; ++i)
                {
                    if (bytes1[i] != bytes2[i])
                    {
                        different = true;
                        break;
                    }
                }
            }
            while (read1 == bytes1.Length && !different);

            return different;
        }

        /// <summary>
        /// Retrieves a check for cached queries and if available, returns the data and.
        /// An age limit can be set which, if cached results are too old and the web request fails, we remove any cache results which are too old.
        /// </summary>
        /// <param name="queryName">Name of the ralrazo query used.</param>
        /// <param name="queryString">The query string, used to generate the filename.</param>
        /// <param name="ageThreshold">Any results older than this will forced to refresh.</param>
        /// <param name="returnMS">boolean to initiate return cache data in the form of a MemoryStream object</param>
        /// <param name="callback">Callback action, called with the retrieved data.</param>
        /// <returns>True if data is available and not too old.</returns>
        public bool Retrieve<T>(string queryName, string queryString, TimeSpan ageThreshold, Action<T, Exception> callback, bool returnMS, ref MemoryStream ms)
        {
            var isSuccsssful = false;

            // Only this check happens outside the lock, so the key can be removed by another
            // thread before GetValue runs. In that case test is null and it counts as too old.
            if (storeAccess.ContainsKey(queryName))
            {
                lock (this.guardObject)
                {
                    var failed = true;

                    // We have data, but is it too old?
                    var test = storeAccess.GetValue(queryName) as System.Nullable<DateTime>;
                    // Compare returns 1 only when the age is longer than the threshold, so an age
                    // equal to it still counts as fresh. With a threshold of one hour, data stored
                    // 59 minutes ago is used; data stored 61 minutes ago is a miss and its folder
                    // and timestamp are removed.
                    if (test != null && TimeSpan.Compare(DateTime.Now - test.Value, ageThreshold) != 1)
                    {
                        // Unpack data from storage
                        var fname = QueryCacheManager.FilenameFromQueryString(queryString);
                        failed = false;
                        // failed is cleared before the file is read, so a missing file or a failed
                        // conversion does not remove the store here, unlike in Find. Only an
                        // absent or expired timestamp does.
                        using (var ds = storeAccess.ReadFile(string.Format("{0}\\{1}", DataCacheLocation, queryName), fname))
                        {
                            if (ds != null)
                            {
                                try
                                {
                                    // Process the data we have.
                                    Logger.Info("Cache hit!");

                                    var result = default(T);
                                    JsonConverter<T> convt = new JsonConverter<T>();
                                    
                                    // Returns T defined as the initial data as MemoryStream object if required.
                                    if (returnMS)
                                    {
                                        // The copy outlives ds, which is closed when the using
                                        // block ends, so the caller can read the cached bytes
                                        // afterwards through ms.
                                        ms = QueryCacheManager.DuplicateStream(ds);
                                        result = convt.Convert(ms);
                                    }
                                    else
                                    {
                                        result = convt.Convert(ds);
                                    }

                                    // The callback runs while the lock is held and before ds is
                                    // disposed. An exception from the callback itself is caught
                                    // below and leads to a second call with the exception.
                                    callback(result, null);
                                    isSuccsssful = true;
                                }
                                catch (Exception e)
                                {
                                    Logger.Error(string.Format("exception {0}", e.Message));
                                    callback(default(T), e);
                                }
                            }
                            else
                            {
                                Logger.Info(string.Format("MISS, no data:{0},{1}", queryName, fname));
                            }
                        }
                    }
                    else
                    {
                        Logger.Info(string.Format("MISS, too old:{0}", queryName));
                    }

                    // If we didn't retrieve successfully, remove dependent items from storage.
                    if (failed)
                    {
                        QueryCacheManager.RemoveIndividualStore(queryName);
                    }
                }
            }
            else
            {
                Logger.Info(string.Format("MISS, No query:{0}", queryName));
            }

            return isSuccsssful;
        }

        /// <summary>
        /// Check to see if we have the data.
        /// </summary>
        /// <param name="queryName">Name of the ralrazo query used.</param>
        /// <param name="queryString">The query string, used to generate the filename.</param>
        /// <param name="ageThreshold">Any results older than this will forced to refresh.</param>
        /// <returns>True if data is available and not too old.</returns>
        public bool Find<T>(string queryName, string queryString, TimeSpan ageThreshold)
        {
            var found = false;

            if (storeAccess.ContainsKey(queryName))
            {
                lock (this.guardObject)
                {
                    var failed = true;

                    // We have data, but is it too old?
                    var test = storeAccess.GetValue(queryName) as System.Nullable<DateTime>;
                    if (test != null && TimeSpan.Compare(DateTime.Now - test.Value, ageThreshold) != 1)
                    {
                        var fname = QueryCacheManager.FilenameFromQueryString(queryString);
                        // The stream is opened only to test that the file exists and is disposed
                        // straight away. A missing file removes the whole store for this query.
                        using (var ds = storeAccess.ReadFile(string.Format("{0}\\{1}", DataCacheLocation, queryName), fname))
                        {
                            if (ds != null)
                            {
                                // We have the data
                                found = true;
                                failed = false;
                            }
                            else
                            {
                                Logger.Info(string.Format("MISS, no data:{0},{1}", queryName, fname));
                            }
                        }
                    }
                    else
                    {
                        Logger.Info(string.Format("MISS, too old:{0}", queryName));
                    }

                    // If we didn't retrieve successfully, remove dependent items from storage.
                    if (failed)
                    {
                        QueryCacheManager.RemoveIndividualStore(queryName);
                    }
                }
            }
            else
            {
                Logger.Info(string.Format("MISS, No query:{0}", queryName));
            }

            return found;
        }

        /// <summary>
        /// Stores the specified data.
        /// </summary>
        /// <param name="queryName">Name of the query.</param>
        /// <param name="queryString">the query string.</param>
        /// <param name="data">Data to store in json form.</param>
        /// <returns>TRUE if stored ok, false if not.</returns>
        public bool Store(string queryName, string queryString, Stream data)
        {
            lock (this.guardObject)
            {
                try
                {
                    // Update the last access key for this retrieval scope.
                    storeAccess.SetValue(queryName, DateTime.Now);

                    // Store the data
                    var fname = QueryCacheManager.FilenameFromQueryString(queryString);
                    storeAccess.WriteFile(string.Format("{0}\\{1}", DataCacheLocation, queryName), fname, data);
                    Logger.Info(string.Format("Written:{0}, {1}", queryName, fname));
                }
                catch (Exception e)
                {
                    // The timestamp has already been written, so the whole store for this query is
                    // removed to avoid a timestamp with no data behind it.
                    Logger.Error(string.Format("exception {0}", e.Message));

                    // Try to remove the store
                    QueryCacheManager.RemoveIndividualStore(queryName);
                }
            }

            return true;
        }

        /// <summary>
        /// Cleans all cached data from a given query, or all queries if not specified.
        /// </summary>
        /// <param name="queryName">Optional name of the query to be cleaned.</param>
        /// <param name="age">Optional maximum age to any day specified by age after this will be cleaned.</param>
        public bool CleanUp(string queryName, TimeSpan? age = null)
        {
            var result = true;

            lock (this.guardObject)
            {
                // Check the age of the query, then remove all file data unless within age limits.
                if (storeAccess.ContainsKey(queryName) && age != null)
                {
                    // Get time of last query, if recent enough, keep the data.
                    var test = storeAccess.GetValue(queryName) as System.Nullable<DateTime>;
                    if (test != null && TimeSpan.Compare(DateTime.Now - test.Value, age.Value) != 1)
                    {
                        result = false;
                    }
                }

                // Remove the data cache store - and the local storage reference
                if (result)
                {
                    QueryCacheManager.RemoveIndividualStore(queryName);
                }
            }

            return result;
        }

        public bool CleanAll()
        {
            // Only the folder is removed. Timestamps set by Store stay in storage, so a later
            // Retrieve or Find sees the key and then finds no file.
            storeAccess.RemoveDirectory(QueryCacheManager.DataCacheLocation);
            return true;
        }

        /// <summary>
        /// Creates the filename from the query string.
        /// </summary>
        /// <param name="queryString">The query string.</param>
        /// <returns>File name.</returns>
        private static string FilenameFromQueryString(string queryString)
        {
            // Every query string under one query name maps to a file named by its hash in hex. A
            // hash of 255 gives "FF" and a hash of -1 gives "FFFFFFFF". Two strings with the same
            // hash share one file. The hash is worked out from the characters, so a later run of
            // the app finds the same file.
            return string.Format("{0:X}", queryString.Aggregate(0, (hash, c) => hash * 31 + c));
        }

        /// <summary>
        /// Removes the individual store.
        /// </summary>
        /// <param name="queryName">Name of the query.</param>
        private static void RemoveIndividualStore(string queryName)
        {
            // The folder is removed before the timestamp, so the key never remains without this
            // removal having been attempted.
            storeAccess.RemoveDirectory(string.Format("{0}\\{1}", DataCacheLocation, queryName));
            storeAccess.RemoveValue(queryName);
        }
    }
}
