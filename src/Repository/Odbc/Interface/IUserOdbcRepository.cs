/*
 * Declares the ODBC user repository's contract as IUserRepository itself, adding no members.
 */
using AuthenticationWebAPI.Repository.Interface;

namespace AuthenticationWebAPI.Repository.Odbc.Interface;

public interface IUserOdbcRepository : IUserRepository
{
}
