/*
 * Declares an asynchronous check of login request data; it returns no value.
 */
using AuthenticationWebAPI.JsonModels;

namespace AuthenticationWebAPI.Service;

public interface ILoginValidatorService
{
    Task Validate(LoginRequestData loginInfo);
}
