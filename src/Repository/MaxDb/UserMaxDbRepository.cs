using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.MaxDb;
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.Repository.MaxDb.Interface;

namespace AuthenticationWebAPI.Repository.MaxDb;

/// <summary>
/// Repositório responsável por toda a comunicação com o banco de dados
/// MaxDb no que diz respeito às operações referentes ao usuário,
/// como o login e a verificação da existência no banco.
/// </summary>
public class UserMaxDbRepository(TransactionContextMaxDb ctx) : ConnectionMaxDbRepository(ctx), IUserMaxDbRepository
{
    /// <summary>
    /// Método responsável por fazer a consulta no banco de dados se o usuário com
    /// o respectivo login existe ou não.
    /// </summary>
    /// <param name="login">Login do usuário em questão.</param>
    /// <returns>Usuário encontrado ou nulo.</returns>
    /// <exception cref="UserNotFoundException">Em caso de falha na consulta do usuário.</exception>
    public async Task<Usr?> FindByLogin(string login)
    {
        try
        {
            // Single quotes in the login are doubled before it is placed between quotes. A null
            // login produces an empty string comparison instead of IS NULL.
            var query = $"SELECT {GetColunasSelect()}\r\n                    FROM USR\r\n                    WHERE USR.USR_LOGIN = '{login?.Replace("'", "''")}'";

            // No matching row returns null rather than throwing, so callers must check for null
            // themselves.
            var user = await QueryFirstOrDefaultAsync<Usr?>(query);

            return user;
        }
        catch (InvalidOperationException)
        {
            // Only InvalidOperationException is mapped to UserNotFoundException. Any other
            // exception from the query propagates unchanged.
            throw new UserNotFoundException();
        }
    }

    /// <summary>
    /// Método responsável por retornar uma string contendo as colunas no padrão SQL e as colunas em padrão C#
    /// da tabela USR, para que possam ser utilizados em outras query's.
    /// </summary>
    /// <returns>Colunas em padrão SQL e C#.</returns>
    public string GetColunasSelect()
        => "USR_LOGIN AS UsrLogin,\r\n          USR_PSV AS UsrPsv,\r\n          USR_COD AS UsrCod,\r\n          USR_NOME AS UsrNome,\r\n          USR_GRP AS UsrGrp,\r\n          USR_STR_COD AS UsrStrCod,\r\n          USR_STATUS AS UsrStatus,\r\n          USR_SENHA AS UsrSenha,\r\n          USR_SENHA_HASH AS UsrSenhaHash,\r\n          USR_IND_SENHA_EXPIRA AS UsrIndSenhaExpira,\r\n          USR_DT_ALTER_SENHA AS UsrDtAlterSenha";
}
