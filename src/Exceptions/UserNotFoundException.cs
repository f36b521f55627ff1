/*
 * Exception raised when no user matches, using a localized message.
 */
namespace AuthenticationWebAPI.Exceptions;

public class UserNotFoundException() : Exception(Resource.UserNotFound)
{
}
