/*
 * Routes each session operation to one of two injected repositories. Every call builds a new
 * DatabaseSettings and checks its database type: Odbc goes to the ODBC repository, and every other
 * type goes to the SQL Server/Oracle repository. The choice is made again on each call, so Commit
 * reaches the repository that earlier calls used only while the configured type stays the same.
 */
using APIUtils.Database.Common;
using APIUtils.Database.Smart.Model;
using AuthenticationWebAPI.Repository.Interface;
using AuthenticationWebAPI.Repository.Odbc.Interface;
using AuthenticationWebAPI.Repository.SqlServerOracle.Interface;

namespace AuthenticationWebAPI.Repository;

public class SessionRepository : ISessionRepository
{
    private readonly ISessionSqlServerOracleRepository repoServerOracle;
    private readonly ISessionOdbcRepository repoOdbc;

    public SessionRepository(ISessionSqlServerOracleRepository repoServerOracle, ISessionOdbcRepository repoOdbc)
    {
        this.repoServerOracle = repoServerOracle;
        this.repoOdbc = repoOdbc;
    }

    public async Task CreateSession(GrSes session)
    {
        DatabaseSettings dbSettings = new DatabaseSettings();

        // The early return stops the session from also being written through the other repository.
        if (dbSettings.DatabaseType == DatabaseType.Odbc)
        {
            await repoOdbc.CreateSession(session);
            return;
        }

        await repoServerOracle.CreateSession(session);
    }

    public async Task<GrSes?> FindActiveSessionById(int sessionId)
    {
        DatabaseSettings dbSettings = new DatabaseSettings();

        if (dbSettings.DatabaseType == DatabaseType.Odbc)
            return await repoOdbc.FindActiveSessionById(sessionId);

        return await repoServerOracle.FindActiveSessionById(sessionId);
    }

    public async Task<List<GrSes>> FindExpiredSessions(TimeSpan threshold)
    {
        DatabaseSettings dbSettings = new DatabaseSettings();

        if (dbSettings.DatabaseType == DatabaseType.Odbc)
            return await repoOdbc.FindExpiredSessions(threshold);

        return await repoServerOracle.FindExpiredSessions(threshold);
    }

    /// <summary>
    /// SessionService calls this after editing sessions returned by the find methods, so those
    /// edits are saved only when the same backend is selected here.
    /// </summary>
    public async Task Commit()
    {
        DatabaseSettings dbSettings = new DatabaseSettings();

        if (dbSettings.DatabaseType == DatabaseType.Odbc)
        {
            await repoOdbc.Commit();
            return;
        }

        await repoServerOracle.Commit();
    }
}
