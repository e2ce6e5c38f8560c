/*
 * Keeps a running tally of like, comment and relationship notification counts in one
 * isolated-storage text file, stored as three comma-separated integers. Writing reads the stored
 * tally first and combines it with the new counts. Reading parses the file back into a
 * Notifications object, and clearing deletes the file. One static mutex is held around each file
 * access so the three methods do not touch the file at the same time.
 */
using System;
using System.Threading;
using System.IO.IsolatedStorage;
using System.IO;
using Ralrazo.NewCore.Model;
using System.Text;
using Microsoft.Phone.Shell;

namespace Ralrazo.Common.Phone
{
	public class NotificationStorageHelper
	{
        private const string NotificationFileName = "notifications.txt";
        /// <summary>
        /// Shared by all three methods; each waits on it before opening the file and releases it
        /// afterwards.
        /// </summary>
        private static Mutex mutex = new Mutex();

        public static Notifications WriteNotifications(Notifications notifications)
        {
            // Called before this method takes the mutex, since ReadNotifications takes and
            // releases it itself. A null result means there is no file, the file is empty, or all
            // three counts are zero.
            Notifications storedNotifications = ReadNotifications();

            mutex.WaitOne();

            if (storedNotifications != null)
            {
                //We need to calculate the total!!
                notifications = notifications.Add(storedNotifications);
            }

            // For example, counts 3, 0 and 1 are written as "3,0,1", the layout that
            // ReadNotifications splits on commas.
            string contentToWrite = string.Format("{0},{1},{2}", notifications.Likes, notifications.Comments,
                                                  notifications.Relationships);

            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create replaces any earlier content, so the file holds only the latest
                // combined total.
                using (IsolatedStorageFileStream fileStream = file.OpenFile(NotificationStorageHelper.NotificationFileName, FileMode.Create, FileAccess.Write))
                {
                    var bytesToWrite = Encoding.UTF8.GetBytes(contentToWrite);
                    fileStream.Write(bytesToWrite, 0, bytesToWrite.Length);
                }
            }
            mutex.ReleaseMutex();

            return notifications;
        }

        public static Notifications ReadNotifications()
        {
            mutex.WaitOne();

            Notifications notifications = null;

            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (file.FileExists(NotificationStorageHelper.NotificationFileName))
                {
                    using (IsolatedStorageFileStream fileStream = file.OpenFile(NotificationStorageHelper.NotificationFileName, FileMode.Open))
                    {
                        using (StreamReader sr = new StreamReader(fileStream))
                        {
                            string content = sr.ReadToEnd();
                            // The mutex is released here because this early return skips the
                            // release at the end of the method.
                            if (string.IsNullOrEmpty(content))
                            {
                                mutex.ReleaseMutex();
                                return null;
                            }

                            string[] contentSplit = content.Split(',');

                            int likes = Convert.ToInt32(contentSplit[0]);
                            int comments = Convert.ToInt32(contentSplit[1]);
                            int relationships = Convert.ToInt32(contentSplit[2]);

                            // A stored "0,0,0" gives null, so zero counts read the same as having
                            // no file.
                            if (likes > 0 || comments > 0 || relationships > 0)
                            {
                                notifications = new Notifications(likes, comments, relationships);
                            }
                        }
                    }
                }
            }

            mutex.ReleaseMutex();

            return notifications;
        }

        public static void ClearNotifications()
        {
            mutex.WaitOne();

            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (file.FileExists(NotificationStorageHelper.NotificationFileName))
                {
                    file.DeleteFile(NotificationStorageHelper.NotificationFileName);
                }
            }

            mutex.ReleaseMutex();
        }
    }
}
