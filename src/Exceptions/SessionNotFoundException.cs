/*
 * Exception for an unknown session. The id is appended straight after the message, so id 42 gives
 * the text followed by "42".
 */
namespace AuthenticationWebAPI.Exceptions;

public class SessionNotFoundException(int sessionId) : Exception(Resource.SessionNotFound + sessionId)
{
}
