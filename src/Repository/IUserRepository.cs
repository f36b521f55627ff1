/*
 * Declares looking up a user record by its login string.
 */
using APIUtils.Database.Smart.Model;

namespace AuthenticationWebAPI.Repository;

public interface IUserRepository
{
    Task<Usr> FindByLogin(string login);
}
