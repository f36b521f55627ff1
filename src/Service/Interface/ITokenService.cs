/*
 * Declares asynchronous generation of a Token from login request data.
 */
using AuthenticationWebAPI.JsonModels;
using AuthenticationWebAPI.Util;
using System.Threading.Tasks;

namespace AuthenticationWebAPI.Service.Interface
{
    public interface ITokenService
    {
        Task<Token> GenerateToken(LoginRequestData model);
    }
}
