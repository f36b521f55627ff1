using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.MaxDb;
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.Repository.MaxDb.Interface;

namespace AuthenticationWebAPI.Repository.MaxDb;

/// <summary>
/// Repositório responsável por toda a comunicação com o banco de dados
/// MaxDb no que diz respeito às operações referentes a sessões, ou seja,
/// operações de login/logout, consulta das sessões ativas, etc.
/// </summary>
public class SessionMaxDbRepository(TransactionContextMaxDb ctx) : ConnectionMaxDbRepository(ctx), ISessionMaxDbRepository
{
    /// <summary>
    /// Método responsável por verificar se a data e hora passada por parâmetro é nula, caso
    /// contrário, limpa a parte de milissegundos e retorna a string formatada.
    /// </summary>
    /// <param name="valor">Valor que pode ser nulo do tipo DateTime.</param>
    /// <returns>string formatada ou "NULL".</returns>
    private static string InsereDateTimeSeNulo(DateTime? valor) => valor != null ? $"'{valor:yyyy-MM-dd HH:mm:ss}'" : "NULL";

    /// <summary>
    /// Método responsável por verificar se o o número passado é nulo, caso
    /// contrário, retorna o valor formatado.
    /// </summary>
    /// <param name="valor">Valor que pode ser nulo do tipo int.</param>
    /// <returns>Retorna a formatação do valor do parâmetro, caso ele não seja nulo.</returns>
    private static string InsereIntegerSeNulo(int? valor) => valor != null ? $"{valor}" : "NULL";

    /// <summary>
    /// Método responsável por duplicar as aspas simples de um valor textual,
    /// para que possa ser inserido com segurança entre aspas em uma query.
    /// </summary>
    /// <param name="valor">Valor que pode ser nulo.</param>
    /// <returns>Texto com as aspas simples duplicadas.</returns>
    private static string? EscapaTexto(object? valor) => valor?.ToString()?.Replace("'", "''");

    /// <summary>
    /// Método responsável por retornar uma string contendo as colunas no padrão SQL e as colunas em padrão C#
    /// da tabela GR_SES, para que possam ser utilizados em outras query's.
    /// </summary>
    /// <returns>Colunas em padrão SQL e C#.</returns>
    public string GetColunasSelect()
        => $"GR_SES_ID AS GrSesId,\r\n          GR_SES_EQP_NOME AS GrSesEqpNome,\r\n          GR_SES_APL_COD AS GrSesAplCod,\r\n          GR_SES_VERSAO AS GrSesVersao,\r\n          GR_SES_PID AS GrSesPid,\r\n          GR_USR_LOGIN AS GrUsrLogin,\r\n          GR_SES_DTHR_INI AS GrSesDthrIni,\r\n          GR_SES_DTHR_FIM AS GrSesDthrFim,\r\n          GR_SES_STATUS AS GrSesStatus,\r\n          GR_SES_USER_REDE AS GrSesUserRede,\r\n          GR_SES_SID AS GrSesSid,\r\n          GR_SES_DTHR_PULSO AS GrSesDthrPulso,\r\n          GR_SES_KILL_OBS AS GrSesKillObs,\r\n          GR_SES_KILL_DTHR AS GrSesKillDthr,\r\n          GR_SES_SERVER_NAME AS GrSesServerName,\r\n          GR_SES_REMOTE_ADDR AS GrSesRemoteAddr,\r\n          GR_SES_MSG_USR AS GrSesMsgUsr,\r\n          GR_SES_BROWSER AS GrSesBrowser";

    /// <summary>
    /// Método responsável por criar uma nova sessão na tabela GR_SES.
    /// </summary>
    /// <param name="session">Modelo de sessão preenchido.</param>
    public async Task CreateSession(GrSes session)
    {
        // Text columns are wrapped in quotes after doubling single quotes. A null text value
        // becomes an empty string, not NULL. Nullable dates and the nullable SID become an
        // unquoted NULL. Numeric ids go in unquoted. Dates use the yyyy-MM-dd HH:mm:ss form, so
        // the fractional seconds are dropped.
        var query = $"INSERT INTO GR_SES(GR_SES_ID,\r\n                                        GR_SES_EQP_NOME,\r\n                                        GR_SES_APL_COD,\r\n                                        GR_SES_VERSAO,\r\n                                        GR_SES_PID,\r\n                                        GR_USR_LOGIN,\r\n                                        GR_SES_DTHR_INI,\r\n                                        GR_SES_DTHR_FIM,\r\n                                        GR_SES_STATUS,\r\n                                        GR_SES_USER_REDE,\r\n                                        GR_SES_SID,\r\n                                        GR_SES_DTHR_PULSO,\r\n                                        GR_SES_KILL_OBS,\r\n                                        GR_SES_KILL_DTHR,\r\n                                        GR_SES_SERVER_NAME,\r\n                                        GR_SES_REMOTE_ADDR,\r\n                                        GR_SES_MSG_USR,\r\n                                        GR_SES_BROWSER)\r\n                               VALUES ( {session.GrSesId},\r\n                                        '{EscapaTexto(session.GrSesEqpNome)}',\r\n                                        '{EscapaTexto(session.GrSesAplCod)}',\r\n                                        '{EscapaTexto(session.GrSesVersao)}',\r\n                                        {session.GrSesPid},\r\n                                        '{EscapaTexto(session.GrUsrLogin)}',\r\n                                        '{session.GrSesDthrIni:yyyy-MM-dd HH:mm:ss}',\r\n                                        {InsereDateTimeSeNulo(session.GrSesDthrFim)},\r\n                                        '{EscapaTexto(session.GrSesStatus)}',\r\n                                        '{EscapaTexto(session.GrSesUserRede)}',\r\n                                        {InsereIntegerSeNulo(session.GrSesSid)},\r\n                                        {InsereDateTimeSeNulo(session.GrSesDthrPulso)},\r\n                                        '{EscapaTexto(session.GrSesKillObs)}',\r\n                                        {InsereDateTimeSeNulo(session.GrSesKillDthr)},\r\n                                        '{EscapaTexto(session.GrSesServerName)}',\r\n                                        '{EscapaTexto(session.GrSesRemoteAddr)}',\r\n                                        '{EscapaTexto(session.GrSesMsgUsr)}',\r\n                                        '{EscapaTexto(session.GrSesBrowser)}')";

        // If the insert throws, Commit is never reached, so no half-created session is committed.
        await ExecuteAsync(query);
        // Commits at once, so the new session is persisted before this method returns rather than
        // waiting for a later commit by the caller.
        await Commit();
    }


    /// <summary>
    /// Método responsável por buscar a sessão ativa por meio do id dela e do status A.
    /// </summary>
    /// <param name="sessionId">Id da sessão do tipo int.</param>
    /// <returns>Sessão ativa</returns>
    /// <exception cref="SessionNotFoundException">Em caso da sessão não ser encontrada.</exception>
    public async Task<GrSes> FindActiveSessionById(int sessionId)
    {
        // Only rows with status A count as active. A session with that id in any other status is
        // treated the same as a missing one.
        var query = $"SELECT {GetColunasSelect()}\r\n                    FROM GR_SES\r\n                    WHERE GR_SES.GR_SES_STATUS = '{"A"}'\r\n                      AND GR_SES.GR_SES_ID = {sessionId}";

        var session = await QueryFirstOrDefaultAsync<GrSes>(query);

        // Zero matching rows yield null, which is turned into SessionNotFoundException. Callers
        // therefore never receive null from this method.
        if (session == null)
            throw new SessionNotFoundException(sessionId);
        return session;
    }

    /// <summary>
    /// Método responsável por buscar as sessões expiradas, isto é, as que estão com status A e o
    /// tempo de pulso é maior do que o tempo limite.
    /// </summary>
    /// <param name="threshold">Timespam contendo o tempo limite.</param>
    /// <returns>Lista de sessões expiradas.</returns>
    public async Task<List<GrSes>> FindExpiredSessions(TimeSpan threshold)
    {
        // The cutoff is local time minus the threshold. For example, with a 30-minute threshold at
        // 10:00 the cutoff is 09:30, and sessions whose last pulse is before 09:30 are returned.
        var currentTime = DateTime.Now - threshold;

        // The comparison is strict, so a pulse exactly at the cutoff is not expired. Rows with a
        // NULL pulse never satisfy the comparison in SQL and are not returned. The cutoff is
        // formatted like the stored pulse, without fractional seconds.
        var query = $"SELECT {GetColunasSelect()}\r\n                    FROM GR_SES\r\n                    WHERE GR_SES.GR_SES_STATUS = '{"A"}'\r\n                      AND GR_SES.GR_SES_DTHR_PULSO < '{currentTime:yyyy-MM-dd HH:mm:ss}'";

        var expiredSessions = await QueryAsync<GrSes>(query);
        // The result is materialized into a list, which is empty when no session has expired.
        return expiredSessions.ToList();
    }
}
