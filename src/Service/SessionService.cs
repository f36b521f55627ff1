/*
 * Manages session records. CreateSession validates the login, takes the next id from the "SES"
 * counter and stores a new active record ("A") built from the request, the host and the current
 * web server process. The other methods load an active session by id, change it in place and then
 * call Commit, which is the only step that follows the edits. KillExpiredSessions closes every
 * session the repository reports as expired for the configured threshold. Closing sets status "E",
 * an end time and a note naming this service.
 */
using AuthenticationWebAPI.JsonModels;
using AuthenticationWebAPI.Repository.Interface;
using AuthenticationWebAPI.Service.Interface;
using AuthenticationWebAPI.Util;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Settings;

namespace AuthenticationWebAPI.Service;

public class SessionService : ISessionService
{
    ILoginValidatorService validatorService;
    ISessionRepository sessionRepository;
    ICntRepository cntRepository;

    const string grSesKillObs = "AuthenticationWebAPI";
    const int expirationThresholdMinutesDefault = 5;
    private readonly int expirationThresholdMinutes;

    public SessionService(ILoginValidatorService validatorService, ISessionRepository sessionRepository, ICntRepository cntRepository)
    {
        this.validatorService = validatorService;
        this.sessionRepository = sessionRepository;
        this.cntRepository = cntRepository;

        // Read once at construction; a value of zero or less is replaced by the five-minute
        // default in KillExpiredSessions.
        this.expirationThresholdMinutes = AppSettings.GetInt("SessionManagement", "ExpirationThreshold");
    }

    public async Task<SessionCreateResponseData> CreateSession(LoginRequestData loginData, HttpContext httpContext)
    {
        await validatorService.Validate(loginData);

        // Origem is checked only after Validate, so a request missing both a password and an
        // origin reports the missing password first.
        if (string.IsNullOrWhiteSpace(loginData.Origem))
            throw new Exceptions.MissingDataException("Origem");

        var sessionId = await cntRepository.GenerateNext("SES", 0);
        // Longer origins keep only their first 10 characters; for example, a 14-character value
        // loses its last 4.
        var origem = loginData.Origem.Length <= 10 ? loginData.Origem : loginData.Origem.Substring(0, 10);
        
        var browser = httpContext.Request.Headers.UserAgent.ToString();
        // MapToIPv4 turns an IPv4-mapped IPv6 address into dotted form; with no remote address the
        // field stays null.
        var ipv4 = httpContext.Connection.RemoteIpAddress?.MapToIPv4().ToString();

        var machineName = Environment.MachineName;
        // Stores the first PID found for w3wp.exe, or for iisexpress.exe when there is none; if
        // neither is found, the PID is 0.
        var pidList = ProcessHelper.GetPidWindows("w3wp.exe");

        if (pidList.Count == 0)
            pidList = ProcessHelper.GetPidWindows("iisexpress.exe");

        // cria uma nova sessão conforme necessário
        var session = new GrSes
        {
            GrSesId = sessionId,
            GrSesEqpNome = machineName,
            GrSesServerName = machineName,
            GrSesAplCod = origem,
            GrSesVersao = "00",
            GrSesPid = pidList.Count > 0 ? (int)pidList[0] : 0,
            GrUsrLogin = loginData.Login,
            GrSesDthrIni = DateTime.Now,
            GrSesDthrPulso = DateTime.Now,
            GrSesStatus = "A",
            GrSesBrowser = browser,
            GrSesRemoteAddr = ipv4
        };

        await sessionRepository.CreateSession(session);

        return new SessionCreateResponseData(sessionId);
    }

    public async Task<GrSes> FindSession(SessionFindRequestData model)
    {
        // Busca a sessão solicitada
        return await sessionRepository.FindActiveSessionById(model.SessionId);
    }

    public async Task UpdateSession(SessionFindRequestData model)
    {
        // Busca a sessão solicitada
        var session = await sessionRepository.FindActiveSessionById(model.SessionId);

        // Atualiza a hora do pulso da sessão
        session.GrSesDthrPulso = DateTime.Now;

        await sessionRepository.Commit();
    }

    /// <summary>
    /// Unlike KillExpiredSessions, this sets only the end time and leaves the kill time empty.
    /// </summary>
    public async Task EndSession(SessionFindRequestData model)
    {
        // Busca a sessão solicitada
        var session = await sessionRepository.FindActiveSessionById(model.SessionId);

        // Encerra a sessão
        session.GrSesStatus = "E";
        session.GrSesDthrFim = DateTime.Now;
        session.GrSesKillObs = grSesKillObs;
        session.GrSesMsgUsr = Resource.SessionClosedByRequest;

        await sessionRepository.Commit();
    }

    public async Task KillExpiredSessions()
    {
        // Example: a setting of 0 or -3 gives a 5-minute threshold; 15 gives 15 minutes.
        var threshold = TimeSpan.FromMinutes(expirationThresholdMinutes > 0 ? expirationThresholdMinutes : expirationThresholdMinutesDefault);
        var sessions = await sessionRepository.FindExpiredSessions(threshold);

        foreach (var session in sessions)
        {
            session.GrSesStatus = "E";
            session.GrSesDthrFim = DateTime.Now;
            session.GrSesKillDthr = DateTime.Now;
            session.GrSesKillObs = grSesKillObs;
            session.GrSesMsgUsr = Resource.InactiveSessionClosed;
        }

        // A single Commit after the loop saves all closures together, and it runs even when no
        // session expired.
        await sessionRepository.Commit();
    }
}
