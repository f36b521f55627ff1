// Stand-in for APIUtils, the maker's shared library: the database settings, the ODBC connection and
// the Smart repositories that the project calls.
using System.Data.Odbc;
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using APIUtils.Database.Smart.Repository.Odbc;
using APIUtils.Database.Smart.Repository.Odbc.Interface;
using APIUtils.Settings;
using Dapper;

namespace APIUtils.Database.Common
{
    public enum DatabaseType
    {
        SqlServer,
        Oracle,
        Odbc
    }

    public class DatabaseSettings
    {
        /// <summary>Setting DatabaseSettings:DatabaseType; SqlServer when it is not set.</summary>
        public DatabaseType DatabaseType { get; } =
            Enum.TryParse<DatabaseType>(AppSettings.GetString("DatabaseSettings", "DatabaseType"), true, out var type) ? type : DatabaseType.SqlServer;
    }
}

namespace APIUtils.Database.Smart.Repository.Odbc.Interface
{
    public interface IConnectionOdbcRepository
    {
        Task<int> ExecuteAsync(string sql, object? param = null);
        Task<T?> QueryFirstOrDefaultAsync<T>(string sql, object? param = null);
        Task<IEnumerable<T>> QueryAsync<T>(string sql, object? param = null);
        Task Commit();
    }
}

namespace APIUtils.Database.Smart.Repository.Odbc
{
    /// <summary>One ODBC connection a scope (setting ConnectionStrings:SmartOdbc) and its open transaction.</summary>
    public sealed class TransactionContextOdbc : IDisposable
    {
        private OdbcConnection? connection;
        private OdbcTransaction? transaction;

        public OdbcTransaction Transaction
        {
            get
            {
                if (connection == null)
                {
                    connection = new OdbcConnection(AppSettings.GetString("ConnectionStrings", "SmartOdbc"));
                    connection.Open();
                }

                return transaction ??= connection.BeginTransaction();
            }
        }

        public void Commit()
        {
            transaction?.Commit();
            transaction?.Dispose();
            transaction = null;
        }

        public void Dispose()
        {
            transaction?.Dispose();
            connection?.Dispose();
        }
    }

    public class ConnectionOdbcRepository(TransactionContextOdbc ctx) : IConnectionOdbcRepository
    {
        /// <summary>Parameters, where given, are named in the SQL as ?name?.</summary>
        public Task<int> ExecuteAsync(string sql, object? param = null)
            => ctx.Transaction.Connection!.ExecuteAsync(sql, param, ctx.Transaction);

        public Task<T?> QueryFirstOrDefaultAsync<T>(string sql, object? param = null)
            => ctx.Transaction.Connection!.QueryFirstOrDefaultAsync<T?>(sql, param, ctx.Transaction);

        public Task<IEnumerable<T>> QueryAsync<T>(string sql, object? param = null)
            => ctx.Transaction.Connection!.QueryAsync<T>(sql, param, ctx.Transaction);

        public virtual Task Commit()
        {
            ctx.Commit();
            return Task.CompletedTask;
        }
    }
}

namespace APIUtils.Database.Smart.Repository.Interface
{
    public interface ILoginRepository
    {
        Task Add(Grw grw);
    }

    public interface ICntRepository
    {
        /// <summary>The next number of the counter (name, serie) in table CNT.</summary>
        Task<int> GenerateNext(string name, int serie);
    }

    public interface ICfgRepository
    {
        Task<bool> Get();
    }
}

namespace APIUtils.Database.Smart.Repository
{
    public class LoginRepository(TransactionContextOdbc ctx) : ConnectionOdbcRepository(ctx), ILoginRepository
    {
        public async Task Add(Grw grw)
        {
            await ExecuteAsync("""
                INSERT INTO GRW (GRW_GUID, GRW_GUID_RENEW, GRW_USR_LOGIN, GRW_APP, GRW_STATUS, GRW_DTHR, GRW_GR_SES_ID)
                VALUES (?GrwGuid?, ?GrwGuidRenew?, ?GrwUsrLogin?, ?GrwApp?, ?GrwStatus?, ?GrwDthr?, ?GrwGrSesId?)
                """, grw);
            await Commit();
        }
    }

    public class CntRepository(TransactionContextOdbc ctx) : ConnectionOdbcRepository(ctx), ICntRepository
    {
        public async Task<int> GenerateNext(string name, int serie)
        {
            var param = new { name, serie };
            // The update locks the counter's row until the commit, so two callers never get the same number
            var updated = await ExecuteAsync("UPDATE CNT SET CNT_NUM = CNT_NUM + 1 WHERE CNT_COD = ?name? AND CNT_SERIE = ?serie?", param);
            if (updated == 0)
                await ExecuteAsync("INSERT INTO CNT (CNT_COD, CNT_SERIE, CNT_NUM) VALUES (?name?, ?serie?, 1)", param);

            var next = await QueryFirstOrDefaultAsync<int>("SELECT CNT_NUM FROM CNT WHERE CNT_COD = ?name? AND CNT_SERIE = ?serie?", param);
            await Commit();
            return next;
        }
    }

    public class CfgRepository(TransactionContextOdbc ctx) : ConnectionOdbcRepository(ctx), ICfgRepository
    {
        /// <summary>True when the database answers; an error goes up to the caller.</summary>
        public async Task<bool> Get()
        {
            await QueryAsync<object>("SELECT * FROM CFG");
            return true;
        }
    }
}
