using AuthenticationWebAPI.Repository.Interface;

namespace AuthenticationWebAPI.Repository.SqlServerOracle.Interface;

public interface IUserSqlServerOracleRepository : IUserRepository
{
    /// <summary>
    /// Redeclares the base member with the same signature, so one implementing method satisfies
    /// both interfaces.
    /// </summary>
    new Task<APIUtils.Database.Smart.Model.Usr> FindByLogin(string login);
}
