using System.Net.Http.Json;
using System.Text.Json;

namespace AuthenticationWebAPI.Tests;

/// <summary>The session jobs, started as a user starts them; the rows are read from GR_SES.</summary>
public abstract class SessionJobTests(ApiProcess api)
{
    /// <summary>
    /// Callers concatenate their columns into one text value, so a single string comparison checks
    /// them all.
    /// </summary>
    private static async Task<string> Row(int id, string columns)
        => (string)(await Db.Scalar($"SELECT {columns} FROM GR_SES WHERE GR_SES_ID = $1", id))!;

    [Fact]
    public async Task Create_session_inserts_an_active_GR_SES_row_with_the_next_SES_number()
    {
        var login = await Db.CreateUser("123");
        var request = new HttpRequestMessage(HttpMethod.Post, "Session")
        {
            Content = JsonContent.Create(new { login, senha = "123", origem = "ORIGEM_LONGA" })
        };
        request.Headers.UserAgent.ParseAdd("TesteAgente/1.0");

        var response = await api.Client.SendAsync(request);

        Assert.Equal(200, (int)response.StatusCode);
        var id = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement
            .GetProperty("detalhes").GetProperty("sessionId").GetInt32();
        // Origem is cut to its first 10 characters, so "ORIGEM_LONGA" is stored as "ORIGEM_LON";
        // the remote address is the loopback the client calls from.
        Assert.Equal($"A ORIGEM_LON {login} TesteAgente/1.0 127.0.0.1",
            await Row(id, "GR_SES_STATUS || ' ' || GR_SES_APL_COD || ' ' || GR_USR_LOGIN || ' ' || GR_SES_BROWSER || ' ' || GR_SES_REMOTE_ADDR"));
        // The id is drawn from the SES counter, so the counter has reached at least this id.
        Assert.True((int)(await Db.Scalar("SELECT CNT_NUM FROM CNT WHERE CNT_COD = 'SES'"))! >= id);
        // A second session gets a different id.
        Assert.NotEqual(id, await api.CreateSession());
    }

    [Fact]
    public async Task Find_session_answers_the_active_session_and_404_for_an_unknown_one()
    {
        var id = await api.CreateSession();

        var (status, body) = await api.Send(HttpMethod.Get, $"Session/{id}");
        Assert.Equal(200, status);
        Assert.Equal(id, body.GetProperty("detalhes").GetProperty("grSesId").GetInt32());
        Assert.Equal("A", body.GetProperty("detalhes").GetProperty("grSesStatus").GetString());

        Assert.Equal(404, (await api.Send(HttpMethod.Get, "Session/-1")).Status);
    }

    [Fact]
    public async Task Update_session_moves_the_pulse_to_now()
    {
        var id = await api.CreateSession();
        // The pulse is set 30 seconds back, so finding it within the last 10 seconds proves the
        // update moved it.
        await Db.Scalar("UPDATE GR_SES SET GR_SES_DTHR_PULSO = GR_SES_DTHR_PULSO - INTERVAL '30 seconds' WHERE GR_SES_ID = $1", id);

        var (status, _) = await api.Send(HttpMethod.Put, "Session/Update", new { sessionId = id });

        Assert.Equal(200, status);
        Assert.Equal("true", await Row(id, "(GR_SES_DTHR_PULSO > LOCALTIMESTAMP - INTERVAL '10 seconds')::TEXT"));
    }

    [Fact]
    public async Task End_session_ends_it_so_that_it_is_found_no_more()
    {
        var id = await api.CreateSession();

        var (status, _) = await api.Send(HttpMethod.Put, "Session/End", new { sessionId = id });

        Assert.Equal(200, status);
        Assert.Equal("E AuthenticationWebAPI Sessão encerrada por requisição do usuário. true",
            await Row(id, "GR_SES_STATUS || ' ' || GR_SES_KILL_OBS || ' ' || GR_SES_MSG_USR || ' ' || (GR_SES_DTHR_FIM IS NOT NULL)::TEXT"));
        // An ended session is unknown to every route, including a second End.
        Assert.Equal(404, (await api.Send(HttpMethod.Get, $"Session/{id}")).Status);
        Assert.Equal(404, (await api.Send(HttpMethod.Put, "Session/Update", new { sessionId = id })).Status);
        Assert.Equal(404, (await api.Send(HttpMethod.Put, "Session/End", new { sessionId = id })).Status);
    }
}

/// <summary>The hosted cleanup, every minute, ends the sessions without a pulse for over a minute.</summary>
public abstract class SessionCleanupTests(ApiProcess api)
{
    [Fact]
    public async Task The_cleanup_ends_an_idle_session_without_any_request()
    {
        var idle = await api.CreateSession();
        var alive = await api.CreateSession();
        // Two minutes exceeds the one-minute limit; the other session keeps its fresh pulse and
        // must stay active.
        await Db.Scalar("UPDATE GR_SES SET GR_SES_DTHR_PULSO = LOCALTIMESTAMP - INTERVAL '2 minutes' WHERE GR_SES_ID = $1", idle);

        var status = "SELECT GR_SES_STATUS FROM GR_SES WHERE GR_SES_ID = $1";
        // Cleanup runs once a minute, so up to 150 one-second polls cover two runs plus start-up;
        // the loop stops as soon as the status leaves "A".
        for (var i = 0; i < 150 && (string)(await Db.Scalar(status, idle))! == "A"; i++)
            await Task.Delay(1000);

        Assert.Equal("E Sessão encerrada por inatividade. true", await Db.Scalar(
            "SELECT GR_SES_STATUS || ' ' || GR_SES_MSG_USR || ' ' || (GR_SES_KILL_DTHR IS NOT NULL)::TEXT FROM GR_SES WHERE GR_SES_ID = $1", idle));
        Assert.Equal("A", await Db.Scalar(status, alive));
    }
}

/// <summary>
/// The same session jobs and cleanup run against both the default and the ODBC fixtures.
/// </summary>
public class SessionTests(DefaultApi api) : SessionJobTests(api), IClassFixture<DefaultApi>;

public class SessionCleanupDefaultTests(DefaultApi api) : SessionCleanupTests(api), IClassFixture<DefaultApi>;

public class SessionDisabledTests(NoSessionApi api) : IClassFixture<NoSessionApi>
{
    [Fact]
    public async Task Every_session_route_answers_400_when_session_management_is_disabled()
    {
        // A real user with the right password, so the 400 can come only from session management
        // being off; id 1 need not exist.
        var login = await Db.CreateUser("123");
        var answers = new[]
        {
            await api.Send(HttpMethod.Post, "Session", new { login, senha = "123", origem = "TESTE" }),
            await api.Send(HttpMethod.Get, "Session/1"),
            await api.Send(HttpMethod.Put, "Session/Update", new { sessionId = 1 }),
            await api.Send(HttpMethod.Put, "Session/End", new { sessionId = 1 }),
        };

        Assert.All(answers, answer => Assert.Equal(400, answer.Status));
        Assert.StartsWith("Funcionalidade de controle de sessões não está habilitada",
            answers[0].Body.GetProperty("mensagem").GetString());
    }
}

public class OdbcSessionTests(OdbcApi api) : SessionJobTests(api), IClassFixture<OdbcApi>;

public class SessionCleanupOdbcTests(OdbcApi api) : SessionCleanupTests(api), IClassFixture<OdbcApi>;
