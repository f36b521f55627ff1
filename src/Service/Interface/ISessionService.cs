/*
 * Declares asynchronous session operations: creating a session from login data and the HTTP
 * context, then finding, updating and ending one with the same lookup data, plus clearing expired
 * sessions.
 */
using APIUtils.Database.Smart.Model;
using AuthenticationWebAPI.JsonModels;
using Microsoft.AspNetCore.Http;
using System.Threading.Tasks;

namespace AuthenticationWebAPI.Service.Interface
{
    public interface ISessionService
    {
        Task<SessionCreateResponseData> CreateSession(LoginRequestData loginData, HttpContext httpContext);

        Task<GrSes> FindSession(SessionFindRequestData model);

        Task UpdateSession(SessionFindRequestData model);

        Task EndSession(SessionFindRequestData model);

        Task KillExpiredSessions();
    }
}
