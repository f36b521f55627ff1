/*
 * Exception raised for a deactivated user, using a localized message.
 */
namespace AuthenticationWebAPI.Exceptions;

public class UserDeactivatedException() : Exception(Resource.UserDeactivated)
{
}
