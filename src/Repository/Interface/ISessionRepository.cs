using APIUtils.Database.Smart.Model;

namespace AuthenticationWebAPI.Repository.Interface;

public interface ISessionRepository
{
    Task CreateSession(GrSes session); //< Cria uma nova sessão
    Task<GrSes> FindActiveSessionById(int sessionId); //< Encontra uma sessão ativa dado o sessionId
    Task<List<GrSes>> FindExpiredSessions(TimeSpan threshold); //< Encontra sessões antigas de acordo com o mais antigo threshold
    /// <summary>
    /// Writes back the changes made to sessions returned by the find methods.
    /// </summary>
    Task Commit();
}
