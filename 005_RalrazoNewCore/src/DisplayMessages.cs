/*
 * Names the messages shown to the user. IUiOperations.GetMessageText returns the text for a value.
 */
namespace Ralrazo.NewCore
{
    public enum DisplayMessages
    {
        SorryError,
        FeedLoadFailed,
        ChangePasswordFailed,
        ChangePasswordOldPasswordMissing,
        ChangePasswordNoNetwork,
        ChangePasswordNewPasswordMatchesOld,
        ChangePasswordPasswordTooShort,
        ChangePasswordPasswordsDoNotMatch,
        ChangePasswordPreviousPasswordSpecified,
        ChangePasswordSuccess,
        PasswordError,
        UsernameExists,
        /// <summary>
        /// UsernameViewModel.CheckUsernameError shows these two: the all-numbers message is tested
        /// first, then the alphanumeric one.
        /// </summary>
        UsernameAllNumbersError,
        UsernameAlphanumericError,
        EmailExists,
        /// <summary>
        /// CheckEmailError and CheckPhoneError in UsernameViewModel pass EmailError and PhoneError
        /// to ShowMessageControl when their patterns reject the field.
        /// </summary>
        EmailError,
        PhoneError,
        UrlError,
        ImageFailedError,
        CommentsLoadFailed,
        CommentsCantDelete,
        FollowingLoadUsersFailed,
        ResetPasswordNoResults,
        CouldntLoadPhoto,
        NoInternetConnection,
        CouldntLoadSearchResults,
        PhotoLinkCopiedToClipboard,
        Register_ServerError,
        ServerErrorMessage,
        InvalidPasswordLength,
    }
}
