/*
 * Declares asynchronous generation of a Token from login request data.
 */
using AuthenticationWebAPI.JsonModels;
using AuthenticationWebAPI.Util;

namespace AuthenticationWebAPI.Service;

public interface ITokenService
{
    Task<Token> GenerateToken(LoginRequestData model);
}
