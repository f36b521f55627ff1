/*
 * Declares one asynchronous check on login request data that returns no value.
 */
using AuthenticationWebAPI.JsonModels;
using System.Threading.Tasks;

namespace AuthenticationWebAPI.Service.Interface
{
    public interface ILoginValidatorService
    {
        Task Validate(LoginRequestData loginInfo);
    }
}
