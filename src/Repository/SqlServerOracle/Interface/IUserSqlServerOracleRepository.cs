/*
 * Marks the IUserRepository implementation that is backed by SQL Server or Oracle.
 */
using AuthenticationWebAPI.Repository.Interface;

namespace AuthenticationWebAPI.Repository.SqlServerOracle.Interface;

public interface IUserSqlServerOracleRepository : IUserRepository
{
}
