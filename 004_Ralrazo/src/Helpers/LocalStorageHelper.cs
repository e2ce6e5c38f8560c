/*
 * Wraps the application's isolated storage in two parts: key/value settings through
 * IsolatedStorageSettings.ApplicationSettings, and files and directories through the user store.
 * Every operation runs under one static lock shared by all instances. Because C# locks are
 * re-entrant, the calls from RemoveDirectory into itself and from WriteFile into CreateDirectory
 * do not deadlock. Each file method first rewrites backslashes as forward slashes and strips
 * leading slashes. Each one opens its own store inside the lock. Failures are logged and turned
 * into null or false, not thrown, so callers only see the return value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using Ralrazo.NewCore;

namespace Ralrazo.Helpers
{
    public class LocalStorageHelper : ILocalStorage
    {
        /// <summary>
        /// The lock is static, so separate instances cannot touch settings or files at the same
        /// time.
        /// </summary>
        static readonly object padlock = new object();

        /// <summary>
        /// Returns null for a missing key and also for any failure, so a null result does not tell
        /// the two cases apart.
        /// </summary>
        public object GetValue(string key)
        {
            try
            {
                lock (padlock)
                {
                    if (IsolatedStorageSettings.ApplicationSettings.Contains(key)) { return IsolatedStorageSettings.ApplicationSettings[key]; }

                    return null;
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Updates an existing key or adds a new one. It then saves all settings straight away, so
        /// each call persists at once. A failed save is only logged.
        /// </summary>
        public void SetValue(string key, object value)
        {
            try
            {
                lock (padlock)
                {
                    if (IsolatedStorageSettings.ApplicationSettings.Contains(key)) { IsolatedStorageSettings.ApplicationSettings[key] = value; }
                    else { IsolatedStorageSettings.ApplicationSettings.Add(key, value); }

                    IsolatedStorageSettings.ApplicationSettings.Save();
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Unlike SetValue, this does not call Save, so the removal is persisted only by a later
        /// Save.
        /// </summary>
        public void RemoveValue(string key)
        {
            try
            {
                lock (padlock)
                {
                    IsolatedStorageSettings.ApplicationSettings.Remove(key);
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Returns false both when the key is absent and when the check fails.
        /// </summary>
        public bool ContainsKey(string key)
        {
            try
            {
                lock (padlock)
                {
                    return IsolatedStorageSettings.ApplicationSettings.Contains(key);
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Normalises the path first: "\\data\\img" becomes "data/img". The path must not be null,
        /// because Replace runs before the try and its exception is not caught here.
        /// </summary>
        public Boolean DirectoryExists(String path)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            try
            {
                lock (padlock)
                {
                    using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        return isolatedStorageFile.DirectoryExists(path);
                    }
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Deletes the tree depth first: subdirectories, then files, then the directory itself.
        /// IsolatedStorageFile.DeleteDirectory needs the directory to be empty. It returns false
        /// when the directory does not exist or any step throws. Deletions already made are not
        /// undone.
        /// </summary>
        public Boolean RemoveDirectory(String path)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            try
            {
                lock (padlock)
                {
                    using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (isolatedStorageFile.DirectoryExists(path))
                        {
                            try
                            {
                                var directories = isolatedStorageFile.GetDirectoryNames(path + "/*");
                                foreach (var directory in directories)
                                {
                                    // The backslash join is normalised when the call re-enters, so
                                    // "a" and "b" become "a\\b" and then "a/b". The result of the
                                    // recursive call is ignored. If a child is left behind, the
                                    // DeleteDirectory below throws and the catch returns false.
                                    this.RemoveDirectory(String.Format("{0}\\{1}", path, directory));
                                }
                                var files = isolatedStorageFile.GetFileNames(path + "/*");
                                foreach (var file in files)
                                {
                                    isolatedStorageFile.DeleteFile(path + "/" + file);
                                }
                                // By this point every file and subdirectory has been removed,
                                // which DeleteDirectory needs.
                                isolatedStorageFile.DeleteDirectory(path);
                                return true;
                            }
                            catch (IsolatedStorageException ex)
                            {
                                // Execution continues to the final return false after this.
                                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return false;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the directory already existed or was created, and false when creation
        /// or the store access failed.
        /// </summary>
        public Boolean CreateDirectory(String path)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            var returnValue = true;
            try
            {
                lock (padlock)
                {
                    using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (!isolatedStorageFile.DirectoryExists(path))
                        {
                            try
                            {
                                isolatedStorageFile.CreateDirectory(path);
                            }
                            catch (IsolatedStorageException ex)
                            {
                                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                                returnValue = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return false;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns file names only, without the path. The result is null when the directory is
        /// missing or a call fails, and an empty array when the directory has no files.
        /// </summary>
        public String[] GetFileNames(String path)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            String[] returnValue = null;
            try
            {
                lock (padlock)
                {
                    using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (isolatedStorageFile.DirectoryExists(path))
                        {
                            try
                            {
                                returnValue = isolatedStorageFile.GetFileNames(path + "/*");
                            }
                            catch (IsolatedStorageException ex)
                            {
                                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return returnValue;
            }
            return returnValue;
        }

        /// <summary>
        /// Returns null when the file is missing or cannot be opened. The stream is handed back
        /// open, so the caller must dispose it. Only path is normalised; filename is appended as
        /// given.
        /// </summary>
        public Stream ReadFile(String path, String filename)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            Stream returnValue = null;

            try
            {
                lock (padlock)
                {
                    using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        try
                        {
                            var filePath = String.Format("{0}/{1}", path, filename);

                            if (isolatedStorageFile.FileExists(filePath)) { returnValue = isolatedStorageFile.OpenFile(filePath, FileMode.Open); }
                        }
                        catch (IsolatedStorageException ex)
                        {
                            Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return returnValue;
            }

            return returnValue;
        }

        /// <summary>
        /// Overwrites any existing file, creating the directory first if needed. Returns false when
        /// the write fails.
        /// </summary>
        public Boolean WriteFile(String path, String filename, Stream data)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            var returnValue = true;
            try
            {
                lock (padlock)
                {
                    using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        try
                        {
                            var filePath = String.Format("{0}/{1}", path, filename);

                            // CreateDirectory takes the same lock again on this thread and opens
                            // its own store. Its result is ignored: if it fails, OpenFile below
                            // throws IsolatedStorageException and this method returns false.
                            this.CreateDirectory(path);

                            using (var isolatedStorageFileStream = isolatedStorageFile.OpenFile(filePath, FileMode.Create))
                            {
                                // CopyTo reads from data's current position to its end. A stream
                                // that has already been read to its end therefore produces an
                                // empty file.
                                data.CopyTo(isolatedStorageFileStream);
                                // Flush(true) pushes the bytes through to storage before the
                                // stream is disposed.
                                isolatedStorageFileStream.Flush(true);
                            }
                        }
                        catch (IsolatedStorageException ex)
                        {
                            Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                            returnValue = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                // Failures outside IsolatedStorageException land here and return false.
                return false;
            }

            return returnValue;
        }

        /// <summary>
        /// Returns true only when the directory exists and DeleteFile did not throw. A missing
        /// directory gives false without trying the delete.
        /// </summary>
        public Boolean DeleteFile(String path, String filename)
        {
            path = path.Replace('\\', '/').TrimStart('/');
            var returnValue = false;
            try
            {
                lock (padlock)
                {
                    using (var isolatedStorageFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (isolatedStorageFile.DirectoryExists(path))
                        {
                            try
                            {
                                isolatedStorageFile.DeleteFile(path + "/" + filename);

                                returnValue = true;
                            }
                            catch (IsolatedStorageException ex)
                            {
                                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Ralrazo.NewCore.Logging.Logger.Error(ex.Message);
                return returnValue;
            }
            return returnValue;
        }
    }
}
