namespace Ralrazo.Navigation
{
    using Ralrazo.NewCore.Contracts.DTOs;

    /// <summary>
    /// Page parameter helpers for a user.
    /// </summary>
    public static class UserExtensions
    {
        /// <summary>
        /// Makes the user the parameter of the page shown now.
        /// </summary>
        public static void UpdateParam(this User user)
        {
            NavigationExtension.UpdateParam(user);
        }
    }
}
