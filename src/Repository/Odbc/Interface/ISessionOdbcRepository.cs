/*
 * Marker interface that binds the session contract to the ODBC implementation.
 */
using AuthenticationWebAPI.Repository.Interface;
using APIUtils.Database.Smart.Model;

namespace AuthenticationWebAPI.Repository.Odbc.Interface;

public interface ISessionOdbcRepository : ISessionRepository
{
}
