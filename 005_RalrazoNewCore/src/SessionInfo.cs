/*
 * Holds one login session as a cookie container scoped to the target site URI, and reads or writes
 * it as a plain line-based file in local storage. Name, ID and IsAuthenticated all read cookie
 * values through FindEntry, so a session counts as signed in once a non-empty ds_user_id cookie is
 * present for TargetSiteURI. Save and Load share one layout: device id, site URI, cookie count,
 * then four lines per cookie with name, value, path and expiry.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Ralrazo.NewCore.Logging;
using Ralrazo.NewCore.Utilities;

namespace Ralrazo.NewCore
{
    public class SessionInfo
    {
        private const string UserCookieName = "ds_user";
        private const string IDCookieName = "ds_user_id";
        private const string SessionFolderName = "\\SessionFolder";
        private const string SessionCacheFileName = "SessionData";

        /// <summary>
        /// Sets the date/time that the server thinks it is. This helps to provide an accurate
        /// timestamp when sending objects that require timestamp information in a request body.
        /// </summary>
        public static DateTime ServerTime = DateTime.Now;

        public SessionInfo(string deviceID, string uriPath)
        {
            this.DeviceID = deviceID;
            this.TargetSiteURI = new Uri(uriPath);
            this.SessionCookieContainer = new CookieContainer();
        }

        public CookieContainer SessionCookieContainer { get; set; }

        public string Name
        {
            get { return FindEntry(UserCookieName); }
        }

        public string ID
        {
            get { return FindEntry(IDCookieName); }
        }

        public bool IsAuthenticated
        {
            get { return !string.IsNullOrEmpty(ID); }
        }

        public string DeviceID { get; private set; }

        public Uri TargetSiteURI { get; private set; }

        /// <summary>
        /// Returns null when the folder or file is absent, or when reading fails; in the failing
        /// case the file is deleted as well, so the next load finds no stored session.
        /// </summary>
        public static SessionInfo Load(ILocalStorage storage)
        {
            SessionInfo session = null;
            if (storage.DirectoryExists(SessionFolderName))
            {
                var files = storage.GetFileNames(SessionFolderName);
                if (files.Contains(SessionCacheFileName))
                {
                    try
                    {
                        // Create an instance of StreamReader to read from our file.
                        // The using statement also closes the StreamReader.
                        using (var sr = new StreamReader(storage.ReadFile(SessionFolderName, SessionCacheFileName)))
                        {
                            var deviceID = sr.ReadLine();
                            var uriPath = sr.ReadLine();

                            session = new SessionInfo(deviceID, uriPath);

                            // A missing count line converts to 0 and yields a session with no
                            // cookies; text that is not a number throws and lands in the catch.
                            var count = Convert.ToInt32(sr.ReadLine());
                            for (var i = 0; i < count; i++) // add cookies
                            {
                                // Name, value and path are read in the order Save writes them.
                                var cookie = new Cookie(sr.ReadLine(), sr.ReadLine(), sr.ReadLine());
                                // Expiry text is parsed with the current culture, matching how
                                // Save formats it with ToString.
                                cookie.Expires = Convert.ToDateTime(sr.ReadLine());
                                session.SessionCookieContainer.Add(session.TargetSiteURI, cookie);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any partly built session is discarded rather than returned.
                        session = null;

                        try
                        {
                            storage.DeleteFile(SessionFolderName, SessionCacheFileName);
                        }
                        catch (Exception)
                        {
                            Logger.Error("Failed to remove the session token");
                        }

                        Logger.Error(string.Format("Failed to load session information. Exception: {0}", ex));
                    }
                }
            }

            return session;
        }

        /// <summary>
        /// Write the session information to local storage,
        /// replacing any stored session information.
        /// </summary>
        /// <returns>A value of true if the session information
        ///     is succesfully written or if no session is given,
        ///     false otherwise.
        /// </returns>
        public static bool Save(SessionInfo session, ILocalStorage storage)
        {
            bool returnResult = false;
            try
            {
                // When the folder already exists the old file is removed first, so a write that
                // throws or reports failure leaves no stored session.
                if (!storage.DirectoryExists(SessionFolderName))
                {
                    storage.CreateDirectory(SessionFolderName);
                }
                else
                {
                    storage.DeleteFile(SessionFolderName, SessionCacheFileName);
                }

                // A null session just clears the stored data and counts as success.
                if (session != null)
                {
                    StringBuilder saveToStore = new StringBuilder();
                    saveToStore.AppendLine(session.DeviceID);
                    saveToStore.AppendLine(session.TargetSiteURI.ToString());
                    // Only cookies that GetCookies returns for TargetSiteURI are written; Load
                    // adds them all back under that same URI.
                    CookieCollection coll = session.SessionCookieContainer.GetCookies(session.TargetSiteURI);
                    saveToStore.AppendLine(coll.Count.ToString());
                    foreach (Cookie sharedCookie in coll)
                    {
                        saveToStore.AppendLine(sharedCookie.Name);
                        saveToStore.AppendLine(sharedCookie.Value);
                        saveToStore.AppendLine(sharedCookie.Path);
                        saveToStore.AppendLine(sharedCookie.Expires.ToString());
                    }

                    returnResult = storage.WriteFile(SessionFolderName, SessionCacheFileName, QueryCacheManager.StringToStream(saveToStore.ToString()));
                }
                else
                {
                    returnResult = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(string.Format("Failed to save session information. Exception: {0}", ex));
            }

            return returnResult;
        }

        /// <summary>
        /// Returns the value of the named cookie for TargetSiteURI, or an empty string when the
        /// container is null or no such cookie exists.
        /// </summary>
        public string FindEntry(string name)
        {
            var returnResult = string.Empty;
            if (this.SessionCookieContainer != null && this.SessionCookieContainer.GetCookies(this.TargetSiteURI) != null && this.SessionCookieContainer.GetCookies(this.TargetSiteURI)[name] != null)
            {
                returnResult = this.SessionCookieContainer.GetCookies(this.TargetSiteURI)[name].Value;
            }

            return returnResult;
        }
    }
}
