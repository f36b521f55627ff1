/*
 * Declares the session lifecycle: creation from login data and the HTTP context, then lookup,
 * update and ending from request data, and expired-session cleanup.
 */
using APIUtils.Database.Smart.Model;
using AuthenticationWebAPI.JsonModels;
using Microsoft.AspNetCore.Http;

namespace AuthenticationWebAPI.Service;

public interface ISessionService
{
    Task<SessionCreateResponseData> CreateSession(LoginRequestData loginData, HttpContext httpContext);
    Task<GrSes> FindSession(SessionFindRequestData model);
    Task UpdateSession(SessionFindRequestData model);
    Task EndSession(SessionFindRequestData model);
    Task KillExpiredSessions();
}
