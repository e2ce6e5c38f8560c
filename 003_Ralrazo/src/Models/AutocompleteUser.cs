/*
 * A LINQ to SQL row for a user: a long primary key plus three string columns. Every setter
 * compares the new value with the field and does nothing on a match. Otherwise it raises
 * PropertyChanging, writes the field, then raises PropertyChanged, the event pair that LINQ to SQL
 * change tracking and data binding listen for. State lives only in the four backing fields.
 */
using System.ComponentModel;
using System.Data.Linq.Mapping;

namespace Ralrazo.Models
{
    /// <summary>
    /// With no Name given, the table takes its name from the class.
    /// </summary>
    [Table]
    public class AutocompleteUser : INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Private UserId variable

        /// <summary>
        /// Backing field for the key column; a long defaults to 0 until set.
        /// </summary>
        private long userId;

        #endregion

        #region Private ImageUrl variable

        private string imageUrl;

        #endregion

        #region Private Username variable

        private string username;

        #endregion

        #region Private Fullname variable

        private string fullname;

        #endregion

        #region Column public long UserId

        /// <summary>
        /// Database column that is an identifier
        /// </summary>
        [Column(IsDbGenerated = false, IsPrimaryKey = true, CanBeNull = false)]
        public long UserId
        {
            get
            {
                return this.userId;
            }
            set
            {
                // Assigning the value already held raises neither event, so a repeated key write
                // is not recorded as a change.
                if (this.userId != value)
                {
                    // Changing must fire before the field is written, so listeners still read the
                    // old value; PropertyChanged then fires after it.
                    this.NotifyPropertyChanging("UserId");
                    this.userId = value;
                    this.NotifyPropertyChanged("UserId");
                }
            }
        }

        #endregion

        #region Column public string ImageUrl

        /// <summary>
        /// A bare Column maps to a column named after the property; with no CanBeNull setting it
        /// may hold null.
        /// </summary>
        [Column]
        public string ImageUrl
        {
            get
            {
                return this.imageUrl;
            }
            set
            {
                // String != compares text, not references: an equal string from another instance,
                // or null replacing null, raises no event.
                if (this.imageUrl != value)
                {
                    this.NotifyPropertyChanging("ImageUrl");
                    this.imageUrl = value;
                    this.NotifyPropertyChanged("ImageUrl");
                }
            }
        }

        #endregion

        #region Column public string Username

        [Column]
        public string Username
        {
            get
            {
                return this.username;
            }
            set
            {
                if (this.username != value)
                {
                    this.NotifyPropertyChanging("Username");
                    this.username = value;
                    this.NotifyPropertyChanged("Username");
                }
            }
        }

        #endregion

        #region Column public string Fullname

        [Column]
        public string Fullname
        {
            get
            {
                return this.fullname;
            }
            set
            {
                if (this.fullname != value)
                {
                    this.NotifyPropertyChanging("Fullname");
                    this.fullname = value;
                    this.NotifyPropertyChanged("Fullname");
                }
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify that a property changed
        private void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot leave a null delegate to invoke.
            PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((null != propertyChanged))
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        // Used to notify that a property is about to change
        private void NotifyPropertyChanging(string propertyName)
        {
            // The same local copy guards the changing event.
            PropertyChangingEventHandler propertyChanging = this.PropertyChanging;
            if ((null != propertyChanging))
            {
                propertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion
    }
}
