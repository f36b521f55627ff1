/*
 * Reads and writes session rows in the GR_SES table over ODBC, building SQL as text. The rows
 * returned by the two find methods are remembered in a list. The caller may change them and then
 * call Commit, which writes the status, pulse, end, kill and message columns back for each
 * remembered row before committing the underlying transaction. CreateSession inserts a row and
 * commits at once, so it also flushes any sessions loaded earlier through the same instance.
 */
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc;
using APIUtils.Database.Smart.Repository.Odbc.Interface;

namespace AuthenticationWebAPI.Repository.Odbc;

public class SessionOdbcRepository : ConnectionOdbcRepository, ISessionOdbcRepository
{
    // Sessões entregues ao serviço, que as altera e depois chama Commit
    private readonly List<GrSes> sessoesCarregadas = [];

    public SessionOdbcRepository(TransactionContextOdbc ctx) : base(ctx)
    {
    }

    /// <summary>
    /// Each alias matches a GrSes property name, so query results can be mapped onto that model by
    /// name.
    /// </summary>
    public string GetColunasSelect() => """
          GR_SES_ID AS GrSesId,
          GR_SES_EQP_NOME AS GrSesEqpNome,
          GR_SES_APL_COD AS GrSesAplCod,
          GR_SES_VERSAO AS GrSesVersao,
          GR_SES_PID AS GrSesPid,
          GR_USR_LOGIN AS GrUsrLogin,
          GR_SES_DTHR_INI AS GrSesDthrIni,
          GR_SES_DTHR_FIM AS GrSesDthrFim,
          GR_SES_STATUS AS GrSesStatus,
          GR_SES_USER_REDE AS GrSesUserRede,
          GR_SES_SID AS GrSesSid,
          GR_SES_DTHR_PULSO AS GrSesDthrPulso,
          GR_SES_KILL_OBS AS GrSesKillObs,
          GR_SES_KILL_DTHR AS GrSesKillDthr,
          GR_SES_SERVER_NAME AS GrSesServerName,
          GR_SES_REMOTE_ADDR AS GrSesRemoteAddr,
          GR_SES_MSG_USR AS GrSesMsgUsr,
          GR_SES_BROWSER AS GrSesBrowser
        """;

    /// <summary>
    /// Each single quote is doubled so the value stays inside a SQL string literal, so O'Neil
    /// becomes O''Neil. A null input gives null.
    /// </summary>
    private static string? EscaparTexto(object? valor) => valor?.ToString()?.Replace("'", "''");

    /// <summary>
    /// A date is written as a quoted yyyy-MM-dd HH:mm:ss literal, which drops fractions of a
    /// second. A null date is written as the bare keyword NULL.
    /// </summary>
    private static string InsereDateTimeSeNulo(DateTime? valor) => valor != null ? $"'{valor:yyyy-MM-dd HH:mm:ss}'" : "NULL";

    /// <summary>
    /// Text is escaped and quoted, while null becomes the unquoted NULL instead of the string
    /// 'NULL'.
    /// </summary>
    private static string InsereTextoSeNulo(string? valor) => valor != null ? $"'{EscaparTexto(valor)}'" : "NULL";

    /// <summary>
    /// Numbers are written unquoted, and null becomes NULL.
    /// </summary>
    private static string InsereIntegerSeNulo(int? valor) => valor != null ? $"{valor}" : "NULL";

    public async Task CreateSession(GrSes session)
    {
        // Columns that always have values are quoted directly. A null string there becomes an
        // empty literal '' rather than NULL. Nullable columns go through the InsereSeNulo helpers.
        var sql = $"""
                INSERT INTO GR_SES(GR_SES_ID,
                                        GR_SES_EQP_NOME,
                                        GR_SES_APL_COD,
                                        GR_SES_VERSAO,
                                        GR_SES_PID,
                                        GR_USR_LOGIN,
                                        GR_SES_DTHR_INI,
                                        GR_SES_DTHR_FIM,
                                        GR_SES_STATUS,
                                        GR_SES_USER_REDE,
                                        GR_SES_SID,
                                        GR_SES_DTHR_PULSO,
                                        GR_SES_KILL_OBS,
                                        GR_SES_KILL_DTHR,
                                        GR_SES_SERVER_NAME,
                                        GR_SES_REMOTE_ADDR,
                                        GR_SES_MSG_USR,
                                        GR_SES_BROWSER)
                               VALUES ( {session.GrSesId},
                                        '{EscaparTexto(session.GrSesEqpNome)}',
                                        '{EscaparTexto(session.GrSesAplCod)}',
                                        '{EscaparTexto(session.GrSesVersao)}',
                                        {session.GrSesPid},
                                        '{EscaparTexto(session.GrUsrLogin)}',
                                        '{session.GrSesDthrIni:yyyy-MM-dd HH:mm:ss}',
                                        {InsereDateTimeSeNulo(session.GrSesDthrFim)},
                                        '{EscaparTexto(session.GrSesStatus)}',
                                        {InsereTextoSeNulo(session.GrSesUserRede)},
                                        {InsereIntegerSeNulo(session.GrSesSid)},
                                        {InsereDateTimeSeNulo(session.GrSesDthrPulso)},
                                        {InsereTextoSeNulo(session.GrSesKillObs)},
                                        {InsereDateTimeSeNulo(session.GrSesKillDthr)},
                                        '{EscaparTexto(session.GrSesServerName)}',
                                        {InsereTextoSeNulo(session.GrSesRemoteAddr)},
                                        {InsereTextoSeNulo(session.GrSesMsgUsr)},
                                        '{EscaparTexto(session.GrSesBrowser)}')
                """;

        await ExecuteAsync(sql);
        // The commit also sends pending updates for any sessions loaded earlier on this instance,
        // and then clears that list.
        await Commit();
    }

    public async Task<GrSes> FindActiveSessionById(int sessionId)
    {
        var sql = $"""
                    SELECT {GetColunasSelect()}
                    FROM GR_SES
                    WHERE GR_SES.GR_SES_STATUS = 'A'
                      AND GR_SES.GR_SES_ID = {sessionId}
                    """;

        var session = await QueryFirstOrDefaultAsync<GrSes>(sql);

        // Only sessions with status 'A' match, so a closed or killed session also ends in
        // SessionNotFoundException.
        if (session == null)
        {
            throw new SessionNotFoundException(sessionId);
        }

        // The session is remembered so that changes the caller makes to it are saved on the next
        // Commit.
        sessoesCarregadas.Add(session);
        return session;
    }

    public async Task<List<GrSes>> FindExpiredSessions(TimeSpan threshold)
    {
        // Local time is used. With a threshold of 30 minutes at 10:00:00, the limit is 09:30:00,
        // and active sessions whose last pulse is earlier are returned. Rows with a NULL pulse
        // fail the comparison and are left out.
        var limit = DateTime.Now - threshold;
        var sql = $"""
                    SELECT {GetColunasSelect()}
                    FROM GR_SES
                    WHERE GR_SES.GR_SES_STATUS = 'A'
                      AND GR_SES.GR_SES_DTHR_PULSO < '{limit:yyyy-MM-dd HH:mm:ss}'
                    """;

        var sessions = await QueryAsync<GrSes>(sql);

        // Every expired session found is queued for update on the next Commit.
        sessoesCarregadas.AddRange(sessions);
        return sessions.ToList();
    }

    public override async Task Commit()
    {
        foreach (var session in sessoesCarregadas)
        {
            // Only the listed columns are written back, with values taken from the session object
            // and the row keyed by GrSesId. Changes to other properties are not saved.
            await ExecuteAsync("""
                UPDATE GR_SES
                   SET GR_SES_STATUS = ?GrSesStatus?,
                       GR_SES_DTHR_PULSO = ?GrSesDthrPulso?,
                       GR_SES_DTHR_FIM = ?GrSesDthrFim?,
                       GR_SES_KILL_DTHR = ?GrSesKillDthr?,
                       GR_SES_KILL_OBS = ?GrSesKillObs?,
                       GR_SES_MSG_USR = ?GrSesMsgUsr?
                 WHERE GR_SES_ID = ?GrSesId?
                """, session);
        }

        // The list is cleared before the base commit, so the same sessions are not updated again
        // by later commits.
        sessoesCarregadas.Clear();
        await base.Commit();
    }
}
