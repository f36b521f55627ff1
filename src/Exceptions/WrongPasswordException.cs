namespace AuthenticationWebAPI.Exceptions;

/// <summary>
/// Exception raised when the given password does not match, using a localized message.
/// </summary>
public class WrongPasswordException() : Exception(Resource.WrongPassword)
{
}
