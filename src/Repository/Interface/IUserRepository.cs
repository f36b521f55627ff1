/*
 * Contract for looking up a user record by its login.
 */
using APIUtils.Database.Smart.Model;

namespace AuthenticationWebAPI.Repository.Interface;

public interface IUserRepository
{
    Task<Usr> FindByLogin(string login);
}
