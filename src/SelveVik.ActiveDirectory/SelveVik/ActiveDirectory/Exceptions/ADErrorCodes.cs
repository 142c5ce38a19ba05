/*
 * Error kinds carried by HubADException: bad credentials, or password complexity failure.
 */
namespace SelveVik.ActiveDirectory.Exceptions
{
    public enum ADErrorCodes
    {
        UsernameOrPasswordIncorrect,
        PasswordComplexityError
    }
}
