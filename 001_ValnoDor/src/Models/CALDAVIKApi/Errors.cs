/*
 * Constants for two login error messages, incorrect password and user not found, for comparison
 * with returned error text.
 */
namespace ValnoDor.Models.CALDAVIKApi
{
    public static class Errors
    {
        public const string Login_IncorrectPassword = "incorrect password";
        public const string Login_UserNotFound = "user not found";
    }
}
