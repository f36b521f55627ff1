/*
 * Request body for login and session calls: a login name, a password, and an optional origin that
 * defaults to null.
 */
using System.ComponentModel;

namespace AuthenticationWebAPI.JsonModels;

public class LoginRequestData
{
    /// <summary>
    /// Origem is optional here, so callers that only check credentials can omit it.
    /// </summary>
    public LoginRequestData(string login, string senha, string? origem = null)
    {
        this.Login = login;
        this.Senha = senha;
        this.Origem = origem;
    }

    [Description("Nome de usuário")]
    public string Login { get; set; }

    [Description("Senha")]
    public string Senha { get; set; }

    [Description("Nome do sistema que está fazendo o request. Obrigatório somente no endpoint de criar sessão.")]
    public string? Origem { get; set; }
}
