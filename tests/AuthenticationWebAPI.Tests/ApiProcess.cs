/*
 * Starts the built program as a child process for integration tests and talks to it over HTTP. The
 * constructor finds the program's build folder from the test build's own path, picks a port,
 * launches the program with the fixture's settings and blocks until GET Test succeeds; Client,
 * Send, CreateSession and the output checks are usable only after that. Standard output and error
 * are gathered on background threads into one buffer guarded by a lock, which Output and
 * OutputContains read. Each subclass passes its own environment settings. Db writes the tests' own
 * rows straight into the database over Npgsql, apart from the program.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using Npgsql;

namespace AuthenticationWebAPI.Tests;

/// <summary>
/// The program started as a user starts it (its own Main, from its build folder), on a free port of 127.0.0.1,
/// with the settings given as environment variables; its console output is kept for the log's checks.
/// </summary>
public abstract class ApiProcess : IDisposable
{
    /// <summary>
    /// Npgsql connection string used in this document only by Db below, for rows the tests insert
    /// themselves; it is not passed to the started program.
    /// </summary>
    public const string ConnectionString = "Host=127.0.0.1;Port=5433;Database=smart;Username=smart;Password=smart";

    /// <summary>
    /// Ended by Dispose, which kills the program's whole process tree.
    /// </summary>
    private readonly Process process;
    /// <summary>
    /// Console lines from both stdout and stderr in arrival order; every access locks on this
    /// builder because the process events fire on background threads.
    /// </summary>
    private readonly StringBuilder output = new();

    public HttpClient Client { get; }
    /// <summary>
    /// The program's build output folder, worked out in the constructor; the version test reads the
    /// DLL's file version from it.
    /// </summary>
    public string ProgramFolder { get; }

    protected ApiProcess(params (string Key, string Value)[] settings)
    {
        // TrimEnd drops a trailing '/' so that DirectoryInfo names the last folder itself: for a
        // test build in .../bin/Release/X, testFolder.Name is X and Parent.Name is Release.
        var testFolder = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
        var configuration = testFolder.Parent!.Name;
        var root = testFolder;
        // Walks up from the test build until a folder holds src/AuthenticationWebAPI.csproj, so
        // the test build must sit somewhere below that root; the program is then expected under
        // src/bin, with the same configuration and last folder name.
        while (!File.Exists(Path.Combine(root.FullName, "src", "AuthenticationWebAPI.csproj")))
            root = root.Parent!;
        ProgramFolder = Path.Combine(root.FullName, "src", "bin", configuration, testFolder.Name);

        // Binding to port 0 lets the operating system choose a free port; the listener is stopped
        // at once so that the program can bind that port through --urls.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}";
        listener.Stop();

        // Runs dotnet on the built DLL from the DLL's own folder; stdout and stderr are redirected
        // so they are captured rather than mixed into the test runner's console.
        var start = new ProcessStartInfo("dotnet", ["AuthenticationWebAPI.dll", "--urls", url])
        {
            WorkingDirectory = ProgramFolder,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        // Each pair becomes an environment variable, and .NET configuration reads a key such as
        // SessionManagement__Enabled as the setting SessionManagement:Enabled.
        foreach (var (key, value) in settings)
            start.Environment[key] = value;

        process = Process.Start(start)!;
        // The handlers are attached before BeginOutputReadLine and BeginErrorReadLine start the
        // asynchronous reads, so no line is lost; at the end of a stream e.Data is null and adds
        // only an empty line.
        process.OutputDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.ErrorDataReceived += (_, e) => { lock (output) output.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        // The base ends in a slash, so a relative path such as Test resolves to
        // /api/v1/Login/Test, while a path starting with / replaces the whole path.
        Client = new HttpClient { BaseAddress = new Uri(url + "/api/v1/Login/") };
        // Polls GET Test every 200 ms for up to 60 seconds. A refused connection while the program
        // is still starting comes out of .Result as an AggregateException and is ignored, and a
        // non-success status is simply retried.
        var deadline = DateTime.Now.AddSeconds(60);
        while (true)
        {
            try
            {
                if (Client.GetAsync("Test").Result.IsSuccessStatusCode)
                    break;
            }
            catch (AggregateException)
            {
                // not listening yet
            }

            // Gives up early if the process has already exited; in both cases the exception
            // carries the captured console output, so the start-up error shows in the test result.
            if (DateTime.Now > deadline || process.HasExited)
                throw new InvalidOperationException("The program did not start:\n" + Output);
            Thread.Sleep(200);
        }
    }

    /// <summary>
    /// A snapshot of everything captured so far, copied from the builder under the lock on each
    /// read.
    /// </summary>
    public string Output
    {
        get { lock (output) return output.ToString(); }
    }

    /// <summary>Waits a little for a text in the console output, which the logger writes in the background.</summary>
    public async Task<bool> OutputContains(string text)
    {
        // Checks up to 50 times at 100 ms intervals, so it waits about five seconds at most, then
        // returns the result of one last check: false rather than an exception when the text never
        // shows.
        for (var i = 0; i < 50 && !Output.Contains(text); i++)
            await Task.Delay(100);
        return Output.Contains(text);
    }

    /// <summary>Creates a user and a session for it; answers the session's id.</summary>
    public async Task<int> CreateSession()
    {
        // Stores the password 123 in USR_SENHA with no hash, status A and no expiry settings,
        // which are CreateUser's defaults.
        var login = await Db.CreateUser("123");
        var (status, body) = await Send(HttpMethod.Post, "Session", new { login, senha = "123", origem = "TESTE" });
        Assert.Equal(200, status);
        // Expects an answer whose "detalhes" object holds an integer "sessionId"; GetProperty
        // matches names case-sensitively, and a missing property or a non-integer id throws.
        return body.GetProperty("detalhes").GetProperty("sessionId").GetInt32();
    }

    /// <summary>Sends a request; answers the status and the JSON answer's root.</summary>
    public async Task<(int Status, JsonElement Body)> Send(HttpMethod method, string path, object? body = null)
    {
        // A given body is serialized with System.Text.Json's defaults, so an anonymous object's
        // property names keep their case, e.g. login, senha and origem.
        var request = new HttpRequestMessage(method, path);
        if (body != null)
            request.Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json");

        var response = await Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        // Every answer must be JSON: an empty or plain-text body makes JsonDocument.Parse throw,
        // and the plain-text Versao endpoint is read with Client.GetStringAsync instead. A
        // non-success status is returned, not thrown.
        return ((int)response.StatusCode, JsonDocument.Parse(text).RootElement);
    }

    public void Dispose()
    {
        // Kill(true) ends the whole process tree that dotnet started, and WaitForExit blocks until
        // that tree is gone, before the client is disposed.
        process.Kill(true);
        process.WaitForExit();
        Client.Dispose();
    }
}

/// <summary>
/// Points smart.ini lookups at IniFile and sets session cleanup to a one-minute interval with an
/// expiration threshold of 1.
/// </summary>
public class DefaultApi() : ApiProcess(("Smart__IniPath", IniFile),
    ("SessionManagement__CleanupIntervalMinutes", "1"), ("SessionManagement__ExpirationThreshold", "1"))
{
    /// <summary>
    /// A file in the temp folder named with the test process's id, e.g. smart-4242.ini, so that
    /// test runs in separate processes get separate files; this class passes only the path and does
    /// not create the file.
    /// </summary>
    public static readonly string IniFile = Path.Combine(Path.GetTempPath(), $"smart-{Environment.ProcessId}.ini");
}

/// <summary>
/// Same cleanup settings as DefaultApi, but with DatabaseType Odbc and no INI path.
/// </summary>
public class OdbcApi() : ApiProcess(("DatabaseSettings__DatabaseType", "Odbc"),
    ("SessionManagement__CleanupIntervalMinutes", "1"), ("SessionManagement__ExpirationThreshold", "1"));

/// <summary>
/// Only turns SessionManagement:Enabled off; every other setting comes from the program's own
/// configuration.
/// </summary>
public class NoSessionApi() : ApiProcess(("SessionManagement__Enabled", "false"));

public class NoDatabaseApi() : ApiProcess(("ConnectionStrings__SmartOdbc",
    "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=1;Database=smart;Uid=smart;Pwd=smart"),
    ("ConnectionStrings__Smart", "Host=127.0.0.1;Port=1;Database=smart;Username=smart;Password=smart"),
    ("SessionManagement__CleanupIntervalMinutes", "1"));

/// <summary>The Smart database's stand-in, for the tests' own rows.</summary>
public static class Db
{
    /// <summary>
    /// Opens a new connection for each call and returns the first column of the first row, or null
    /// when the statement returns no rows, as an INSERT does.
    /// </summary>
    public static async Task<object?> Scalar(string sql, params object?[] values)
    {
        await using var connection = new NpgsqlConnection(ApiProcess.ConnectionString);
        await connection.OpenAsync();
        await using var command = new NpgsqlCommand(sql, connection);
        // Values bind in order to $1, $2 and so on because the parameters are unnamed; null is
        // sent as DBNull.Value so that the column gets SQL NULL.
        foreach (var value in values)
            command.Parameters.Add(new NpgsqlParameter { Value = value ?? DBNull.Value });
        return await command.ExecuteScalarAsync();
    }

    /// <summary>
    /// The letter u plus the first 12 of the 32 hex digits of a new GUID, 13 characters in all, so
    /// each test user gets its own login.
    /// </summary>
    public static string NewLogin() => "u" + Guid.NewGuid().ToString("N")[..12];

    /// <summary>Inserts a user, with a new login unless one is given, and answers that login.</summary>
    public static async Task<string> CreateUser(string? senha, string? hash = null, string status = "A",
        string? expira = null, DateTime? dtAlterSenha = null, string? login = null)
    {
        // A login that is given is used as it stands; only a null login gets a new one.
        login ??= NewLogin();
        // PostgreSQL folds unquoted names such as USR to lower case; USR_COD, USR_NOME and the
        // other columns not listed here are not set.
        await Scalar("""
            INSERT INTO USR (USR_LOGIN, USR_STATUS, USR_SENHA, USR_SENHA_HASH, USR_IND_SENHA_EXPIRA, USR_DT_ALTER_SENHA)
            VALUES ($1, $2, $3, $4, $5, $6)
            """, login, status, senha, hash, expira, dtAlterSenha);
        return login;
    }
}
