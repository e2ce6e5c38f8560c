namespace Ralrazo.Data
{
    using System.Data.Linq;
    using Ralrazo.Models;

    /// <summary>
    /// The local database of users offered for @-mention autocomplete.
    /// </summary>
    public class AutocompleteUserDataContext : DataContext
    {
        public const string DBConnectionString = "Data Source=isostore:/AutocompleteUsers.sdf";

        public AutocompleteUserDataContext(string connectionString)
            : base(connectionString)
        {
        }

        public Table<AutocompleteUser> AutocompleteUserItems;
    }
}
