/*
 * Error cases passed to IUiOperations.ShowMessage(DisplayErrors): lost network, missing results
 * and empty sign-in fields.
 */
namespace Ralrazo.NewCore
{
    public enum DisplayErrors
    {
        NetworkUnavailable,
        SignInNetworkUnavailable,
        RegisterNetworkUnavailable,
        NotFound,
        NotImplemented,
        GenericError,
        SearchResultError,
        NoUsername,
        NoPassword,
        NoEmail,
    }
}
