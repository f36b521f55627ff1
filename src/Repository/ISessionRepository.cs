/*
 * Declares session storage: creating sessions, finding active or expired ones, and committing.
 */
using APIUtils.Database.Smart.Model;

namespace AuthenticationWebAPI.Repository;

public interface ISessionRepository
{
    Task CreateSession(GrSes session);
    Task<GrSes> FindActiveSessionById(int sessionId);
    Task<List<GrSes>> FindExpiredSessions(TimeSpan threshold);
    Task Commit();
}
