/*
 * Checks a login request and throws a specific exception at the first check that fails, returning
 * normally only when every check passes. Validate checks the required fields, loads the user,
 * rejects an inactive status, then checks the password with IsValidPassword and its age with
 * IsExpiredPassword. This order decides which exception a caller sees when several checks would
 * fail. Both helpers read settings through the injected INI service: the hash algorithm (through
 * Crypto) and the number of days before a password expires.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Settings;
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.JsonModels;
using AuthenticationWebAPI.Repository.Interface;
using AuthenticationWebAPI.Service.Interface;
using AuthenticationWebAPI.Util;
using Microsoft.IdentityModel.Tokens;

namespace AuthenticationWebAPI.Service;

public class LoginValidatorService : ILoginValidatorService
{
    private readonly IUserRepository userRepo;
    private readonly IIniService iniService;

    public LoginValidatorService(IUserRepository userRepo, IIniService iniService)
    {
        this.userRepo = userRepo;
        this.iniService = iniService;
    }

    public async Task Validate(LoginRequestData loginInfo)
    {
        if(string.IsNullOrWhiteSpace(loginInfo.Login))
            throw new MissingDataException("Login");

        if (string.IsNullOrWhiteSpace(loginInfo.Senha))
            throw new MissingDataException("Senha");

        // An unknown login fails here with UserNotFoundException, before any hashing or encoding
        // work runs.
        var user = await userRepo.FindByLogin(loginInfo.Login) ?? throw new UserNotFoundException();

        // Only the exact value "I" blocks the login; any other status, including null, passes.
        if (user.UsrStatus == "I")
            throw new UserDeactivatedException();

        // Origem is not checked here; a null value fails the equality test in IsValidPassword and
        // takes the computed-hash branch.
        var isValidPassword = await IsValidPassword(loginInfo.Origem, loginInfo.Login, loginInfo.Senha, user.UsrSenha, user.UsrSenhaHash);

        if (!isValidPassword)
            throw new WrongPasswordException();

        var isExpiredPassword = await IsExpiredPassword(user);

        if (isExpiredPassword)
            throw new ExpiredPasswordException();
    }

    /// <summary>
    /// Valida se a senha fornecida no login é válida. Se o usuário possui hash de login e senha na base de dados, utiliza o parâmetro
    /// origem para determinar a comparação (se for origem=SMARTWEB compara a senha fornecida diretamente com o hash e se for qualquer
    /// outra coisa calcula o hash de login e senha). Caso contrário compara a senha fornecida, pura e criptografada com EncryptPassword
    /// e EncryptLoginAndPassword, com a senha da base de dados
    /// </summary>
    /// <param name="origem">origem do login que define como o hash será comparado (SMARTWEB - a senha fornecida já é o hash, demais - usa HashLoginAndPassword)</param>
    /// <param name="login">O login do usuário que se deseja validar</param>
    /// <param name="providedPassword">A senha, conforme informado pelo usuário no momento do login</param>
    /// <param name="actualPassword">A senha, conforme está no registro do usuário na base de dados</param>
    /// <param name="hashPassword">A senha criptografada em hash de login e senha, conforme está no registro do usuário na base de dados</param>
    /// <returns>Verdadeiro se a senha fornecida é válida</returns>
    private async Task<bool> IsValidPassword(string origem, string login, string providedPassword, string actualPassword, string hashPassword)
    {
        // Surrounding spaces are ignored in every comparison below, including the hash input;
        // actualPassword may be null, hence the conditional access.
        login = login.Trim();
        providedPassword = providedPassword.Trim();
        actualPassword = actualPassword?.Trim();

        // For one fixed origin value, or one fixed login compared case-insensitively through
        // ToUpper, the provided password is expected to already be the stored hash and is compared
        // to it as is.
        if (origem == "SMARTWEB" || login.ToUpper() == "PIXEONADM")
        {
            if (!string.IsNullOrEmpty(hashPassword))
                return providedPassword == hashPassword;
        }
        else
        {
            if (!string.IsNullOrEmpty(hashPassword))
            {
                // The hash covers login followed by password, so the same password gives different
                // hashes for different logins; the comparison is case-sensitive, matching
                // ComputeHash's lowercase hex output.
                var computedHash = await Crypto.HashLoginAndPassword(iniService, login, providedPassword);
                return computedHash == hashPassword;
            }
        }

        // Reached only when the stored hash is null or empty; the password then matches if it
        // equals the stored value as typed, or in either of the two reversible encodings from
        // Crypto.
        var encrypted = Crypto.EncryptPassword(providedPassword);
        var encryptedLoginAndPassword = Crypto.EncryptLoginAndPassword(login, providedPassword);

        // A provided password and a stored password that are both empty count as a match.
        if (providedPassword.IsNullOrEmpty() && actualPassword.IsNullOrEmpty())
            return true;

        if (providedPassword == actualPassword)
            return true;

        if (encrypted == actualPassword)
            return true;

        if (encryptedLoginAndPassword == actualPassword)
            return true;

        return false;
    }

    private async Task<bool> IsExpiredPassword(Usr user)
    {
        // Se a flag de senha expirar não está definida para true então retorna false e não faz mais nada
        if (user.UsrIndSenhaExpira == null || user.UsrIndSenhaExpira != "S")
            return false;

        // Pega do INI a quantidade de dias para expiração
        var valorDefault = 0;
        // Zero is both the default and the "not configured" signal, so a configured value of 0
        // also turns expiry off.
        var diasParaExpirar = await iniService.FindIntBySectionAndKey("SMART", "USR_EXP_PR", valorDefault);

        // Se o valor retornado for igual ao valor default então não há dias para expiração configurados
        if (diasParaExpirar == valorDefault)
            return false;

        // Example: with 30 days configured and a change recorded at 08:00 on day 1, the password
        // counts as expired from just after 08:00 on day 31, compared against local time.
        var dtAlterSenha = user.UsrDtAlterSenha;

        // Se não há data de alteração da senha então não faz sentido seguir em frente
        if (dtAlterSenha == null)
            return false;

        // Compara se a ultima alteração da senha + dias para expirar ultrapassaram a data atual 
        return dtAlterSenha.Value.AddDays(diasParaExpirar) < DateTime.Now;
    }
}
