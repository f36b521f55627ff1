using APIUtils.Database.Smart.Repository.Interface;
using AuthenticationWebAPI.Service.Interface;
using System.Reflection;

namespace AuthenticationWebAPI.Service;

public class VerificaConexaoService : IVerificaConexaoService
{
    private readonly ICfgRepository cfgRepo;

    public VerificaConexaoService(ICfgRepository cfgRepo)
    {
        this.cfgRepo = cfgRepo;
    }

    /// <summary>
    /// Any exception from the configuration query is reported as false instead of being thrown.
    /// </summary>
    public async Task<bool> VerificarConexao()
    {
        try
        {
            var result = await cfgRepo.Get();

            return result;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// For example, "1.2.3+abc123" becomes "1.2.3". A value without '+', including "unknown", is
    /// returned whole.
    /// </summary>
    public string GetVersao()
    {
        var fullVersion = GetFullVersion();

        // Remove the +commit part
        string cleanVersion = fullVersion.Split('+')[0];
        return cleanVersion;
    }

    private static string GetFullVersion()
    {
        var version = Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion ?? "unknown";

        return version;
    }
}
