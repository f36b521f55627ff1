using APIUtils.Database.Smart.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AuthenticationWebAPI.Repository.Interface
{
    public interface ISessionRepository
    {
        Task CreateSession(GrSes session);

        Task<GrSes> FindActiveSessionById(int sessionId);

        Task<List<GrSes>> FindExpiredSessions(TimeSpan threshold);

        Task Commit();
    }
}
