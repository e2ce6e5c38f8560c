/*
 * Holds a username for a user-tag press; Username stays null until assigned.
 */
namespace Ralrazo.Controls {
    public class UserTagPressedEventArgs {
        private string username;
        public string Username {
            get => username;
            set => username = value;
        }
        public UserTagPressedEventArgs(){}
    }
}
