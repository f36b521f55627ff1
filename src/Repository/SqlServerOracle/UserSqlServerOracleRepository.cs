using AuthenticationWebAPI.Exceptions;
using APIUtils.Database.Smart.Context.SqlServerOracle;
using AuthenticationWebAPI.Repository.Interface;
using APIUtils.Database.Smart.Model;
using APIUtils.Exceptions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using AuthenticationWebAPI.Repository.SqlServerOracle.Interface;

namespace AuthenticationWebAPI.Repository.SqlServerOracle;

/// <summary>
/// Looks up users through the Entity Framework context. It wraps database errors in
/// DatabaseException and turns any other query failure into UserNotFoundException.
/// </summary>
public class UserSqlServerOracleRepository : IUserSqlServerOracleRepository
{
    private readonly AuthenticationDbContext db;

    public UserSqlServerOracleRepository(AuthenticationDbContext db)
    {
        this.db = db;
    }

    /// <summary>
    /// Every row with that login is loaded and the first is returned. When no row matches,
    /// FirstOrDefault gives null rather than throwing UserNotFoundException.
    /// </summary>
    public async Task<Usr> FindByLogin(string login)
    {
        try
        {
            var usuarios = await db.Users.Where(u => u.UsrLogin == login).ToListAsync();

            return usuarios.FirstOrDefault();
        }
        catch (SqlException sqlexc)
        {
            throw new DatabaseException(sqlexc);
        }
        catch (InvalidOperationException invalidOperationException)
        {
            // Entity Framework may report a database failure as an InvalidOperationException that
            // wraps a SqlException. That case is unwrapped so it is still reported as a database
            // error.
            var innerSqlException = invalidOperationException.InnerException as SqlException;

            if (innerSqlException is not null)
            {
                throw new DatabaseException(innerSqlException);
            }

            throw new UserNotFoundException();
        }
    }
}
