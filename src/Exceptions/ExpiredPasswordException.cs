/*
 * Exception raised when a password has expired, using a localized message.
 */
namespace AuthenticationWebAPI.Exceptions;

public class ExpiredPasswordException() : Exception(Resource.ExpiredPassword)
{
}
