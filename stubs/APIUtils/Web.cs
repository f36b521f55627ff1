// Stand-in for APIUtils, the maker's shared library: the answer, controller base, exceptions, start-up
// migration hook, request log and extension methods that the project calls.
using System.Text;
using System.Text.Json;
using APIUtils.Database.Smart.Model;
using APIUtils.Rest;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace APIUtils.Rest
{
    /// <summary>The JSON answer of every endpoint: "mensagem" and "detalhes"; it sets the response's status.</summary>
    public class ApiResponse
    {
        public ApiResponse(HttpResponse response, int status, string mensagem, object? detalhes = null)
        {
            response.StatusCode = status;
            Mensagem = mensagem;
            Detalhes = detalhes;
        }

        public string Mensagem { get; }
        public object? Detalhes { get; }
    }
}

namespace APIUtils.Controllers
{
    public class BaseController(IHttpContextAccessor httpContextAccessor) : ControllerBase
    {
        /// <summary>200; a text is the message, anything else goes in "detalhes".</summary>
        protected ApiResponse Success(object result)
            => result is string message ? new ApiResponse(Response, 200, message) : new ApiResponse(Response, 200, "OK", result);

        protected ApiResponse BadRequest(Exception e) => new(Response, 400, e.Message);
        protected ApiResponse Unauthorized(Exception e) => new(Response, 401, e.Message);
        protected ApiResponse NotFound(Exception e) => new(Response, 404, e.Message);
        protected ApiResponse MissingData(Exception e) => new(Response, 422, e.Message);
        protected ApiResponse UnexpectedError(Exception e) => new(Response, 500, e.Message);
    }
}

namespace APIUtils.Exceptions
{
    public class DatabaseException(SqlException e) : Exception(e.Message, e)
    {
    }
}

namespace APIUtils.Migrations
{
    /// <summary>Called once at start with a scope: the API's name and version, and its log.</summary>
    public interface IMigrationApi
    {
        string GetApi();
        string GetVersion();
        void SetScope(IServiceScope scope);
        Task InserirLog(string versao);
        Task InserirLogErro(string versao, string comando, string erro);
        Task InserirEmailErro(string erro);
    }
}

namespace APIUtils.Logging
{
    public static class RequestLoggerInfo
    {
        public class Request
        {
            public string? RequestBody { get; set; }
        }

        public class Response
        {
            public object? ResponseBody { get; set; }
            public Lwl Lwl { get; set; } = new();
        }
    }

    /// <summary>Logs one line a request that ShouldGenerateLog accepts, with what the subclass puts in the Lwl.</summary>
    public abstract class RequestLoggerMiddlewareBase(
        RequestDelegate next,
        ILogger<RequestLoggerMiddlewareBase> logger,
        IServiceScopeFactory serviceScopeFactory)
    {
        protected abstract bool ShouldGenerateLog(string path);
        protected abstract void OnRequestEntry(RequestLoggerInfo.Request info);
        protected abstract Task OnResponseReturn(RequestLoggerInfo.Response info);

        public async Task InvokeAsync(HttpContext context)
        {
            var path = context.Request.Path.ToString();
            if (!ShouldGenerateLog(path))
            {
                await next(context);
                return;
            }

            context.Request.EnableBuffering();
            var requestBody = await new StreamReader(context.Request.Body, Encoding.UTF8, leaveOpen: true).ReadToEndAsync();
            context.Request.Body.Position = 0;
            OnRequestEntry(new RequestLoggerInfo.Request { RequestBody = requestBody });

            var originalBody = context.Response.Body;
            using var buffer = new MemoryStream();
            context.Response.Body = buffer;
            try
            {
                await next(context);
            }
            finally
            {
                context.Response.Body = originalBody;
            }

            var responseBody = Encoding.UTF8.GetString(buffer.ToArray());
            buffer.Position = 0;
            await buffer.CopyToAsync(originalBody);

            var info = new RequestLoggerInfo.Response { ResponseBody = responseBody.Length > 0 ? responseBody : null };
            await OnResponseReturn(info);
            logger.LogInformation("{Path} {Status} {B2bPadrao} {UsrLogin} {Msg}",
                path, context.Response.StatusCode, info.Lwl.LwlB2bPadrao, info.Lwl.LwlUsrLogin, info.Lwl.LwlMsg);
        }
    }
}

namespace APIUtils.ExtensionMethods
{
    public static class JsonDocumentExtensions
    {
        /// <summary>The root's string property of that name, matched without regard to case, else null.</summary>
        public static string? GetStringOrNull(this JsonDocument document, string name)
        {
            if (document.RootElement.ValueKind != JsonValueKind.Object)
                return null;

            foreach (var property in document.RootElement.EnumerateObject())
            {
                if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase) && property.Value.ValueKind == JsonValueKind.String)
                    return property.Value.GetString();
            }

            return null;
        }
    }
}
