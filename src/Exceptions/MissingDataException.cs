/*
 * Exception for a missing required field; the property name is formatted into the localized
 * message.
 */
namespace AuthenticationWebAPI.Exceptions;

public class MissingDataException(string property) : Exception(
  String.Format(Resource.MissingRequiredField, property))
{
}
