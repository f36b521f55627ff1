/*
 * Exception raised when session management is turned off, using a localized message.
 */
namespace AuthenticationWebAPI.Exceptions;

public class SessionManagementDisabledException() : Exception(Resource.SessionManagementIsDisabled)
{
}
