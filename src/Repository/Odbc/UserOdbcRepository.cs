/*
 * Looks up one user row by login over ODBC, building the SQL text from a shared column list, and
 * reports an InvalidOperationException from the query to callers as UserNotFoundException.
 */
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.Repository.Interface;
using AuthenticationWebAPI.Repository.Odbc.Interface;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Odbc;
using APIUtils.Database.Smart.Repository.Odbc.Interface;

namespace AuthenticationWebAPI.Repository.Odbc;

public class UserOdbcRepository : ConnectionOdbcRepository, IUserOdbcRepository
{
    public UserOdbcRepository(TransactionContextOdbc ctx) : base(ctx)
    {
    }

    public async Task<Usr> FindByLogin(string login)
    {
        try
        {
            // Single quotes in the login are doubled before the value is placed inside the quoted
            // SQL literal, and a null login stays null.
            var loginSeguro = login?.Replace("'", "''");
            var sql = $"""
                    SELECT {GetColunasSelect()}
                    FROM USR
                    WHERE USR.USR_LOGIN = '{loginSeguro}'
                    """;

            return await QueryFirstOrDefaultAsync<Usr>(sql);
        }
        catch (InvalidOperationException)
        {
            // Callers see UserNotFoundException in place of an InvalidOperationException raised by
            // the query.
            throw new UserNotFoundException();
        }
    }

    /// <summary>
    /// Each USR column is aliased to a Pascal-case name so the result row can be mapped onto Usr by
    /// name.
    /// </summary>
    public string GetColunasSelect() => """
          USR_LOGIN AS UsrLogin,
          USR_PSV AS UsrPsv,
          USR_COD AS UsrCod,
          USR_NOME AS UsrNome,
          USR_GRP AS UsrGrp,
          USR_STR_COD AS UsrStrCod,
          USR_STATUS AS UsrStatus,
          USR_SENHA AS UsrSenha,
          USR_SENHA_HASH AS UsrSenhaHash,
          USR_IND_SENHA_EXPIRA AS UsrIndSenhaExpira,
          USR_DT_ALTER_SENHA AS UsrDtAlterSenha
        """;
}
