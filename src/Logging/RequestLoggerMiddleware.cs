/*
 * Adapts the shared request logger for this API by skipping test and version calls, capturing the
 * login from the request body, and filling the log entry when the response returns. OnRequestEntry
 * stores the login in an AsyncLocal, so OnResponseReturn in the same request flow reads the same
 * value even though one middleware instance serves every request. Both methods fall back to a
 * fixed default login when none is found.
 */
using System.Text.Json;
using APIUtils.ExtensionMethods;
using APIUtils.Logging;

namespace AuthenticationWebAPI.Logging;

public class RequestLoggerMiddleware : RequestLoggerMiddlewareBase
{
    // O middleware é único para todas as requisições: o login é guardado por requisição
    private readonly AsyncLocal<string> login = new();
    public RequestLoggerMiddleware(
      RequestDelegate next,
      ILogger<RequestLoggerMiddlewareBase> logger,
      IServiceScopeFactory serviceScopeFactory) : base(next, logger, serviceScopeFactory)
    {
    }

    protected override bool ShouldGenerateLog(string path)
    {
        // This is a case-insensitive substring test, so a path such as /api/Testes is skipped as
        // well.
        if (path.Contains("/Test", StringComparison.CurrentCultureIgnoreCase) ||
            path.Contains("/Versao", StringComparison.CurrentCultureIgnoreCase))
        {
            // Não gera log se a chamada for uma das:
            //
            // - /AuthenticationWebAPI/Test
            //
            // Ou
            //
            // - /AuthenticationWebAPI/Versao
            return false;
        }

        return true;
    }

    protected override void OnRequestEntry(RequestLoggerInfo.Request info)
    {
        login.Value = string.Empty;
        // A body that is empty or only whitespace is not parsed, and the login stays empty until
        // the fallback below.
        if (!string.IsNullOrWhiteSpace(info.RequestBody))
        {
            JsonDocument? requestJson = JsonDocument.Parse(info.RequestBody);
            login.Value = requestJson.GetStringOrNull("login") ?? string.Empty;
        }

        if (string.IsNullOrEmpty(login.Value))
        {
            login.Value = "ALNORA";
        }
    }

    protected override Task OnResponseReturn(RequestLoggerInfo.Response info)
    {
        JsonDocument? responseJson = null;

        if (info.ResponseBody != null)
        {
            // The response body is cast to string before parsing. The log message comes from its
            // mensagem property, or stays null when there is no body.
            responseJson = JsonDocument.Parse((string)info.ResponseBody);
        }

        info.Lwl.LwlB2bPadrao = "AUTHWEBAPI";
        info.Lwl.LwlUsrLogin = login.Value;

        // The fallback is repeated here for a request flow where OnRequestEntry left no value in
        // the AsyncLocal.
        if (string.IsNullOrEmpty(info.Lwl.LwlUsrLogin))
        {
            info.Lwl.LwlUsrLogin = "ALNORA";
        }

        info.Lwl.LwlMsg = responseJson?.GetStringOrNull("mensagem");

        return Task.CompletedTask;
    }
}
