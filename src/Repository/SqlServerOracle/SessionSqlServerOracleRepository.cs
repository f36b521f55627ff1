/*
 * Stores and reads GrSes session rows through AuthenticationDbContext, where only status "A"
 * counts as active. CreateSession saves at once, while changes made to sessions returned by the
 * finders are saved only when Commit is called.
 */
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.Repository.SqlServerOracle.Interface;
using APIUtils.Database.Smart.Context.SqlServerOracle;
using APIUtils.Database.Smart.Model;
using Microsoft.EntityFrameworkCore;

namespace AuthenticationWebAPI.Repository.SqlServerOracle;

public class SessionSqlServerOracleRepository : ISessionSqlServerOracleRepository
{
    private AuthenticationDbContext _db;

    public SessionSqlServerOracleRepository(AuthenticationDbContext db)
    {
        _db = db;
    }

    public async Task CreateSession(GrSes session)
    {
        _db.Sessions.Add(session);
        await _db.SaveChangesAsync();
    }

    public async Task<GrSes> FindActiveSessionById(int sessionId)
    {
        var sessions = await _db.Sessions.Where(s => s.GrSesStatus == "A" && s.GrSesId == sessionId).ToListAsync();

        var session = sessions.FirstOrDefault();

        // When no active row has this id, SessionNotFoundException is thrown instead of returning
        // null.
        if (session == null)
        {
            throw new SessionNotFoundException(sessionId);
        }

        return session;
    }

    public async Task<List<GrSes>> FindExpiredSessions(TimeSpan threshold)
    {
        // At 12:00 with a 15-minute threshold the limit is 11:45, so active sessions whose last
        // pulse is earlier than that are returned; the limit uses local time.
        var limit = DateTime.Now - threshold;
        return await _db.Sessions.Where(s => s.GrSesStatus == "A" && s.GrSesDthrPulso < limit).ToListAsync();
    }

    public async Task Commit()
    {
        await _db.SaveChangesAsync();
    }
}
