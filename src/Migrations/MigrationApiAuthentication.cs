using APIUtils.Migrations;
using AuthenticationWebAPI.Service.Interface;

namespace AuthenticationWebAPI.Migrations;

/// <summary>
/// Migration hook that reports this API's name and version. SetScope must be called first, because
/// GetVersion resolves its service from that scope.
/// </summary>
public class MigrationApiAuthentication : IMigrationApi
{
    private IServiceScope? _scope;

    public string GetApi() => "AuthenticationWebApi";

    public string GetVersion()
    {
        // If SetScope has not run yet, _scope is null and this line throws.
        var verificaConexaoService = _scope!.ServiceProvider.GetRequiredService<IVerificaConexaoService>();
        return verificaConexaoService.GetVersao();
    }

    public async Task InserirEmailErro(string erro)
    {
    }

    public void SetScope(IServiceScope scope) => _scope = scope;

    public async Task InserirLog(string versao)
    {
    }

    public async Task InserirLogErro(string versao, string comando, string erro)
    {
    }
}
