/*
 * Reports database reachability and the service version. VerificarConexao turns any exception from
 * the configuration repository into false. GetVersao returns the assembly's informational version
 * without its build metadata.
 */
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

    public async Task<bool> VerificarConexao()
    {
        try
        {
            return await cfgRepo.Get();
        }
        catch (Exception)
        {
            return false;
        }
    }

    public string GetVersao()
    {
        // Example: "1.4.2+abc123" becomes "1.4.2"; a version without "+" is returned whole, and
        // "unknown" is returned when the attribute is missing.
        var fullVersion = GetFullVersion();

        // Remove the +commit part
        return fullVersion.Split('+')[0];
    }

    private static string GetFullVersion()
    {
        return Assembly.GetExecutingAssembly()
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion ?? "unknown";
    }
}
