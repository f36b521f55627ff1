using System.Security.Cryptography;
using System.Text;
using AuthenticationWebAPI.Util;

[assembly: CollectionBehavior(MaxParallelThreads = 8)]

namespace AuthenticationWebAPI.Tests;

/// <summary>The Login token job, in each database mode.</summary>
public abstract class TokenJobTests(ApiProcess api)
{
    protected ApiProcess Api { get; } = api;

    protected async Task<int> Login(string login, string senha, string? origem = null)
        => (await Api.Send(HttpMethod.Post, "", new { login, senha, origem })).Status;

    [Fact]
    public async Task Login_issues_a_token_and_stores_it_in_GRW_and_404_for_an_unknown_user()
    {
        var login = await Db.CreateUser("123");

        var (status, body) = await Api.Send(HttpMethod.Post, "", new { login, senha = "123" });

        Assert.Equal(200, status);
        var token = body.GetProperty("detalhes").GetString()!;
        // The token is an uppercase GUID wrapped in braces.
        Assert.Matches("^\\{[0-9A-F]{8}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{4}-[0-9A-F]{12}\\}$", token);
        Assert.Equal($"{login} A WebService", await Db.Scalar(
            "SELECT GRW_USR_LOGIN || ' ' || GRW_STATUS || ' ' || GRW_APP FROM GRW WHERE GRW_GUID = $1", token));
        // An unknown login answers 404, unlike the 401 of a wrong password.
        Assert.Equal(404, await Login("nobody-" + login, "123"));
    }
}

/// <summary>
/// The token test runs again in ODBC mode; the other login tests run only in the default mode.
/// </summary>
public class OdbcLoginTests(OdbcApi api) : TokenJobTests(api), IClassFixture<OdbcApi>;

public class LoginTests(DefaultApi fixture) : TokenJobTests(fixture), IClassFixture<DefaultApi>
{
    [Fact]
    public async Task Login_refuses_inactive_wrong_and_missing_credentials()
    {
        var login = await Db.CreateUser("123");
        var inactive = await Db.CreateUser("123", status: "I");

        Assert.Equal(401, await Login(inactive, "123"));
        Assert.Equal(401, await Login(login, "124"));
        // An empty login counts as missing: 422, not 404.
        Assert.Equal(422, await Login("", "123"));
        var (status, body) = await Api.Send(HttpMethod.Post, "", new { login });
        Assert.Equal(422, status);
        Assert.Equal("Informação 'Senha' é requerida", body.GetProperty("mensagem").GetString());
    }

    [Fact]
    public async Task Login_accepts_the_stored_password_in_its_encrypted_forms()
    {
        var encrypted = await Db.CreateUser(Crypto.EncryptPassword("abc"));
        var login = Db.NewLogin();
        // This form encrypts login and password together, so the login is drawn before the user is
        // created.
        await Db.CreateUser(Crypto.EncryptLoginAndPassword(login, "SENHA9"), login: login);

        Assert.Equal(200, await Login(encrypted, "abc"));
        Assert.Equal(401, await Login(encrypted, "abd"));
        Assert.Equal(200, await Login(login, "SENHA9"));
        Assert.Equal(401, await Login(login, "SENHA8"));
    }

    private static string Hash(HashAlgorithm algorithm, string text)
    {
        // Code page 1252 is not built into .NET Core, so its provider must be registered first;
        // under it "ç" hashes as one byte, not its two UTF-8 bytes.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        return Convert.ToHexStringLower(algorithm.ComputeHash(Encoding.GetEncoding(1252).GetBytes(text)));
    }

    /// <summary>
    /// The hash covers login followed by password, so two users with the same password store
    /// different hashes.
    /// </summary>
    private static Task<string> CreateHashUser(HashAlgorithm algorithm, string senha)
    {
        var login = Db.NewLogin();
        return Db.CreateUser(null, Hash(algorithm, login + senha), login: login);
    }

    private static Task SetIni(string key, string? value) => value == null
        ? Db.Scalar("DELETE FROM INI WHERE INI_SECAO = 'SMART' AND INI_CHAVE = $1", key)
        : Db.Scalar("""
            INSERT INTO INI (INI_SECAO, INI_CHAVE, INI_VALOR) VALUES ('SMART', $1, $2)
            ON CONFLICT (INI_SECAO, INI_CHAVE) DO UPDATE SET INI_VALOR = EXCLUDED.INI_VALOR
            """, key, value);

    [Fact]
    public async Task Login_compares_the_hash_of_login_and_password_with_the_algorithm_of_TIPO_HASH()
    {
        // With neither an INI row nor the file, MD5 is the default.
        await SetIni("TIPO_HASH", null);
        File.Delete(DefaultApi.IniFile);
        Assert.Equal(200, await Login(await CreateHashUser(MD5.Create(), "senhaç"), "senhaç"));

        // Only the SMART section counts; the MD5 under OUTRA must be ignored.
        File.WriteAllText(DefaultApi.IniFile, "[OUTRA]\nTIPO_HASH=MD5\n[SMART]\nTIPO_HASH=SHA256\n");
        Assert.Equal(200, await Login(await CreateHashUser(SHA256.Create(), "senha"), "senha"));

        // Names match regardless of case, and "SHA2" means SHA-256. The database value wins over
        // the file, which still says SHA256 while these users log in.
        foreach (var (name, algorithm) in new (string, HashAlgorithm)[] { ("SHA1", SHA1.Create()), ("SHA2", SHA256.Create()), ("sha256", SHA256.Create()), ("MD5", MD5.Create()) })
        {
            await SetIni("TIPO_HASH", name);
            var login = await CreateHashUser(algorithm, "senha");
            Assert.Equal(200, await Login(login, "senha"));
            Assert.Equal(401, await Login(login, "senhb"));
        }

        // Restores the MD5 default that later tests creating MD5 users rely on.
        await SetIni("TIPO_HASH", null);
        File.Delete(DefaultApi.IniFile);
    }

    [Fact]
    public async Task Login_from_SMARTWEB_compares_the_given_value_with_the_stored_hash()
    {
        var login = await CreateHashUser(MD5.Create(), "senha");
        var hash = (string)(await Db.Scalar("SELECT USR_SENHA_HASH FROM USR WHERE USR_LOGIN = $1", login))!;

        // From SMARTWEB the stored hash itself is the password, and the plain password is refused.
        Assert.Equal(200, await Login(login, hash, "SMARTWEB"));
        Assert.Equal(401, await Login(login, "senha", "SMARTWEB"));
    }

    [Fact]
    public async Task Login_refuses_a_password_older_than_USR_EXP_PR_days_when_it_expires()
    {
        await SetIni("USR_EXP_PR", "30");
        // One day either side of the 30-day limit keeps the test clear of the boundary; with "N"
        // the age does not matter.
        var expired = await Db.CreateUser("123", expira: "S", dtAlterSenha: DateTime.Now.AddDays(-31));
        var recent = await Db.CreateUser("123", expira: "S", dtAlterSenha: DateTime.Now.AddDays(-29));
        var neverExpires = await Db.CreateUser("123", expira: "N", dtAlterSenha: DateTime.Now.AddDays(-31));

        var (status, body) = await Api.Send(HttpMethod.Post, "", new { login = expired, senha = "123" });
        Assert.Equal(401, status);
        Assert.Equal("A senha expirou.", body.GetProperty("mensagem").GetString());
        Assert.Equal(200, await Login(recent, "123"));
        Assert.Equal(200, await Login(neverExpires, "123"));
    }
}

public class RequestLogTests(DefaultApi api) : IClassFixture<DefaultApi>
{
    [Fact]
    public async Task Each_request_but_Test_and_Versao_is_logged_with_the_login_of_its_body()
    {
        var login = await Db.CreateUser("123");

        await api.Send(HttpMethod.Post, "", new { login, senha = "123" });
        await api.Send(HttpMethod.Get, "Session/0");
        await api.Client.GetStringAsync("Test");
        await api.Client.GetStringAsync("Versao");

        Assert.True(await api.OutputContains($"/api/v1/Login/ 200 AUTHWEBAPI {login} Login efetuado com sucesso."));
        // A request whose body has no login is logged as ALNORA.
        Assert.True(await api.OutputContains("/api/v1/Login/Session/0 404 AUTHWEBAPI ALNORA Sessão não encontrada"));
        Assert.DoesNotContain("/api/v1/Login/Test ", api.Output);
        Assert.DoesNotContain("/api/v1/Login/Versao ", api.Output);

        var logins = Enumerable.Range(0, 20).Select(_ => Db.NewLogin()).ToList();
        // Forty requests run at once; each log line must still carry the login from its own body,
        // not one from a concurrent request.
        await Task.WhenAll(logins.Select(other => api.Send(HttpMethod.Post, "", new { login = other, senha = "123" }))
            .Concat(Enumerable.Range(1, 20).Select(id => api.Send(HttpMethod.Get, $"Session/-{id}"))));
        foreach (var other in logins)
            Assert.True(await api.OutputContains($"/api/v1/Login/ 404 AUTHWEBAPI {other} "));
        for (var id = 1; id <= 20; id++)
            Assert.True(await api.OutputContains($"/api/v1/Login/Session/-{id} 404 AUTHWEBAPI ALNORA "));
    }
}
