// Stand-in for Microsoft.Phone.UserData's contacts: the phone's address book is the text file
// "Contacts.txt" in the isolated store, one contact a line:
//     first name|last name|phone;phone|email;email
// (empty fields allowed; blank lines and lines starting with '#' are skipped). A phone without the
// file gets one with a few contacts the first time they are read.
// SearchAsync raises SearchCompleted on the UI thread with every contact.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;

namespace Microsoft.Phone.UserData
{
    /// <summary>
    /// Only None is defined here; the phone's FilterKind also has DisplayName, PhoneNumber,
    /// EmailAddress and PinnedToStart.
    /// </summary>
    public enum FilterKind
    {
        None
    }

    public sealed class Contacts
    {
        internal const string FileName = "Contacts.txt";

        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        /// <summary>
        /// filter, filterKind and state are ignored, and every contact in the file is returned. The
        /// phone's Contacts searches by the filter and gives state back in the event arguments.
        /// </summary>
        public void SearchAsync(string filter, FilterKind filterKind, object state)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var results = Read();
                if (SearchCompleted != null)
                {
                    SearchCompleted(this, new ContactsSearchEventArgs(results));
                }
            });
        }

        private static List<Contact> Read()
        {
            var contacts = new List<Contact>();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                {
                    Seed(store);
                }

                if (!store.FileExists(FileName))
                {
                    return contacts;
                }

                using (var reader = new StreamReader(store.OpenFile(FileName, FileMode.Open, FileAccess.Read)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                        {
                            continue;
                        }

                        string[] fields = line.Split('|');
                        contacts.Add(new Contact(Field(fields, 0), Field(fields, 1), List(Field(fields, 2)), List(Field(fields, 3))));
                    }
                }
            }

            return contacts;
        }

        private static void Seed(IsolatedStorageFile store)
        {
            using (var writer = new StreamWriter(store.CreateFile(FileName)))
            {
                writer.WriteLine("# first name|last name|phone;phone|email;email");
                writer.WriteLine("Alice|Example||alice@example.com");
                writer.WriteLine("Bob|Example|555-0102|bob@example.com");
                writer.WriteLine("Carol|Example||carol@example.com");
                writer.WriteLine("Dana|Nobody|555-0199|dana@mail.example");
                writer.WriteLine("Plumber|||");
            }
        }

        private static string Field(string[] fields, int index)
        {
            return index < fields.Length ? fields[index].Trim() : string.Empty;
        }

        private static List<string> List(string field)
        {
            return field.Split(';').Select(item => item.Trim()).Where(item => item.Length > 0).ToList();
        }
    }

    /// <summary>
    /// Only Results is carried here; the phone's ContactsSearchEventArgs also has Filter,
    /// FilterKind and State.
    /// </summary>
    public sealed class ContactsSearchEventArgs : EventArgs
    {
        internal ContactsSearchEventArgs(IEnumerable<Contact> results)
        {
            Results = results;
        }

        public IEnumerable<Contact> Results { get; private set; }
    }

    public sealed class Contact
    {
        internal Contact(string firstName, string lastName, IEnumerable<string> phones, IEnumerable<string> emails)
        {
            if (firstName.Length > 0 || lastName.Length > 0)
            {
                CompleteName = new CompleteName(firstName, lastName);
            }

            PhoneNumbers = phones.Select(phone => new ContactPhoneNumber(phone)).ToList();
            EmailAddresses = emails.Select(email => new ContactEmailAddress(email)).ToList();
        }

        /// <summary>Null when the contact has no name.</summary>
        public CompleteName CompleteName { get; private set; }

        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; private set; }

        public IEnumerable<ContactEmailAddress> EmailAddresses { get; private set; }
    }

    public sealed class CompleteName
    {
        internal CompleteName(string firstName, string lastName)
        {
            FirstName = firstName;
            LastName = lastName;
        }

        public string FirstName { get; private set; }

        public string LastName { get; private set; }
    }

    public sealed class ContactPhoneNumber
    {
        internal ContactPhoneNumber(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; private set; }
    }

    public sealed class ContactEmailAddress
    {
        internal ContactEmailAddress(string emailAddress)
        {
            EmailAddress = emailAddress;
        }

        public string EmailAddress { get; private set; }
    }
}
