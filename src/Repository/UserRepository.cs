/*
 * Sends a user lookup by login to either the ODBC repository or the SQL Server/Oracle repository,
 * depending on the configured database type.
 */
using AuthenticationWebAPI.Repository.Interface;
using AuthenticationWebAPI.Repository.Odbc.Interface;
using AuthenticationWebAPI.Repository.SqlServerOracle.Interface;
using APIUtils.Database.Common;
using APIUtils.Database.Smart.Model;

namespace AuthenticationWebAPI.Repository;

public class UserRepository : IUserRepository
{
    private IUserSqlServerOracleRepository repoServerOracle;
    private IUserOdbcRepository repoOdbc;

    public UserRepository(IUserSqlServerOracleRepository repoServerOracle, IUserOdbcRepository repoOdbc)
    {
        this.repoServerOracle = repoServerOracle;
        this.repoOdbc = repoOdbc;
    }

    public async Task<Usr> FindByLogin(string login)
    {
        // A new DatabaseSettings is built on every call, so the type is read for each lookup, and
        // any type other than Odbc goes to the SQL Server/Oracle repository.
        var databaseConfig = new DatabaseSettings();
        if (databaseConfig.DatabaseType == DatabaseType.Odbc)
        {
            return await repoOdbc.FindByLogin(login);
        }
        else
        {
            return await repoServerOracle.FindByLogin(login);
        }
    }
}
