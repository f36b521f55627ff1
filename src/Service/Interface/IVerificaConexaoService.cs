/*
 * Declares an asynchronous boolean connection check and a synchronous version-string getter.
 */
using System.Threading.Tasks;

namespace AuthenticationWebAPI.Service.Interface
{
    public interface IVerificaConexaoService
    {
        Task<bool> VerificarConexao();
        string GetVersao();
    }
}
