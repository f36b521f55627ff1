/*
 * Starts the web API: it hands a fixed name, version and description to ApplicationSetup, builds
 * the configured application from it and runs it until the host shuts down.
 */
using AuthenticationWebAPI.Setup;

namespace AuthenticationWebAPI;

internal class Program
{
    private static async Task Main(string[] args)
    {
        var apiName = "AuthenticationWebAPI";
        var apiVersion = "v1";
        var apiDescription = "Web API dedicada à autenticação de usuário para utilização das demais APIs. O processo é feito diretamente na base de dados do Smart (não envolve nenhuma forma de interop com PowerBuilder) através da geração de tokens na tabela GRW.";

        var setup = new ApplicationSetup(args, apiName, apiVersion, apiDescription);
        // Build and run are chained, so Main stays suspended here for the whole lifetime of the
        // application.
        await setup.ConfigureAndBuildApplication().RunAsync();
    }
}
