/*
 * Integration tests that drive a running program through ApiProcess. xUnit's IClassFixture gives
 * each test class one shared process, started before its first test and disposed after its last.
 * ApiTests checks the health endpoints, the version text, the start-up log line and the OpenAPI
 * document under the default settings. NoDatabaseTests checks that database failures come back as
 * error answers or log lines without taking the process down.
 */
using System.Diagnostics;
using System.Text.Json;

namespace AuthenticationWebAPI.Tests;

public class ApiTests(DefaultApi api) : IClassFixture<DefaultApi>
{
    [Fact]
    public async Task Test_answers_that_the_api_works()
    {
        var (status, body) = await api.Send(HttpMethod.Get, "Test");

        Assert.Equal(200, status);
        // Compares exactly against the answer's "mensagem" field, accents included.
        Assert.Equal("Está funcionando OK!", body.GetProperty("mensagem").GetString());
    }

    [Fact]
    public async Task TestBanco_answers_connected_when_the_database_answers()
    {
        var (status, body) = await api.Send(HttpMethod.Get, "TestBanco");

        Assert.Equal(200, status);
        Assert.Equal("Teste conectado", body.GetProperty("mensagem").GetString());
    }

    [Fact]
    public async Task Versao_answers_the_assembly_version_without_the_commit()
    {
        // Reads the version from the DLL in the program's build folder, not from the test
        // assembly.
        var version = FileVersionInfo.GetVersionInfo(Path.Combine(api.ProgramFolder, "AuthenticationWebAPI.dll")).ProductVersion!;

        // Versao answers plain text, so it is read with GetStringAsync rather than with Send,
        // which parses JSON.
        var answer = await api.Client.GetStringAsync("Versao");

        // A product version of the form X+Y must come back from Versao as X alone; without a + the
        // whole version is expected.
        Assert.Equal(version.Split('+')[0], answer);
    }

    [Fact]
    public async Task The_start_up_migration_hook_reports_the_api_and_its_version()
    {
        var version = await api.Client.GetStringAsync("Versao");

        // Reads Output once, without OutputContains' wait, so the line must already be logged by
        // the time this runs.
        Assert.Contains($"AuthenticationWebApi na versão {version}", api.Output);
    }

    [Fact]
    public async Task The_openapi_document_lists_the_endpoints_with_their_summaries()
    {
        // The leading slash sends this request to /openapi/v1.json at the site root rather than
        // under the client's /api/v1/Login/ base.
        var json = await api.Client.GetStringAsync("/openapi/v1.json");
        var document = JsonDocument.Parse(json).RootElement;

        Assert.Equal("AuthenticationWebAPI", document.GetProperty("info").GetProperty("title").GetString());
        // Collects the summary of every operation on every path, and an operation without a
        // summary makes GetProperty throw; after sorting, the list must equal exactly these eight.
        var summaries = document.GetProperty("paths").EnumerateObject()
            .SelectMany(path => path.Value.EnumerateObject())
            .Select(operation => operation.Value.GetProperty("summary").GetString())
            .Order().ToList();
        Assert.Equal(["Atualizar sessão", "Criar sessão", "Encerrar sessão", "Encontrar sessão", "Gerar token",
            "Obter versão da API", "Testar acesso à API", "Testar acesso à base da API"], summaries);
    }
}

/// <summary>
/// Runs against NoDatabaseApi, whose database connections cannot succeed.
/// </summary>
public class NoDatabaseTests(NoDatabaseApi api) : IClassFixture<NoDatabaseApi>
{
    [Fact]
    public async Task TestBanco_answers_no_connection_when_the_database_does_not_answer()
    {
        var (status, body) = await api.Send(HttpMethod.Get, "TestBanco");

        Assert.Equal(400, status);
        Assert.Equal("Sem conexão!", body.GetProperty("mensagem").GetString());
    }

    [Fact]
    public async Task The_session_cleanup_fails_without_stopping_the_program_when_the_database_does_not_answer()
    {
        // Waits up to 180 one-second steps, three times the one-minute cleanup interval that
        // NoDatabaseApi sets, for the cleanup's failure line; the assertion that follows checks
        // that the program still answers Test with 200.
        for (var i = 0; i < 180 && !api.Output.Contains("Falha na limpeza de sessões expiradas"); i++)
            await Task.Delay(1000);

        Assert.Equal(200, (await api.Send(HttpMethod.Get, "Test")).Status);
    }
}
