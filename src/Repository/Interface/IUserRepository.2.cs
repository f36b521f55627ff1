using APIUtils.Database.Smart.Model;
using System.Threading.Tasks;

namespace AuthenticationWebAPI.Repository.Interface
{
    public interface IUserRepository
    {
        Task<Usr> FindByLogin(string login);
    }
}
