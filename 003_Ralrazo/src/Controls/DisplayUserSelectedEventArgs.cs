/*
 * Event data that carries a selected User together with a username string. The constructor sets
 * both once, and callers can only read them.
 */
using System;
using Ralrazo.NewCore.Contracts.DTOs;

namespace Ralrazo.Controls
{
    public class DisplayUserSelectedEventArgs : EventArgs
    {
        private User user;
        private string username;

        /// <summary>
        /// Neither argument is checked, so either one may be null.
        /// </summary>
        public DisplayUserSelectedEventArgs(User user, string username)
        {
            this.User = user;
            this.Username = username;
        }

        public User User
        {
            get { return this.user; }
            private set { user = value; }
        }

        public string Username
        {
            get { return this.username; }
            private set { username = value; }
        }
    }
}
