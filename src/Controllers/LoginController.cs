/*
 * Exposes the login API: one endpoint issues an authentication token, four manage user sessions,
 * and three are diagnostics for liveness, database connectivity and version. Each action calls an
 * injected service and converts thrown exceptions into an ApiResponse with a matching HTTP status.
 * Expected failures therefore never reach the framework's error pipeline. Session actions first
 * read a configuration flag and refuse to run when session management is off. Most response
 * building uses helpers from the base controller, and the rest uses two private helpers at the end
 * of the class.
 */
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.JsonModels;
using AuthenticationWebAPI.Service.Interface;
using APIUtils.Exceptions;
using APIUtils.Rest;
using APIUtils.Settings;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace AuthenticationWebAPI.Controllers 
{
    /// <summary>
    /// Every action returns the same ApiResponse envelope. The ProducesResponseType list documents
    /// the status codes that the catch blocks can produce, and each code comes from the exception
    /// type that was caught, not from the service's return value.
    /// </summary>
    [ApiController]
    [Route("api/v1/Login")]
    public class LoginController : APIUtils.Controllers.BaseController
    {
        /// <summary>
        /// Used only by Login.
        /// </summary>
        private ITokenService _tokenService;
        /// <summary>
        /// Shared by the four session actions: CreateSession, FindSession, UpdateSession and
        /// EndSession.
        /// </summary>
        private ISessionService _sessionService;
        /// <summary>
        /// Used only by the diagnostic actions TesteBanco and Versao.
        /// </summary>
        private IVerificaConexaoService _verificaConexao;

        /// <summary>
        /// The services arrive through dependency injection. The context accessor goes only to the
        /// base controller, which the Response-based helpers rely on.
        /// </summary>
        public LoginController(ITokenService tokenService, ISessionService sessionService, IVerificaConexaoService verificaConexao, IHttpContextAccessor httpContextAccessor) : base(httpContextAccessor)
        {
            _tokenService = tokenService;
            _sessionService = sessionService;
            _verificaConexao = verificaConexao;
        }


        [HttpPost]
        [EndpointSummary("Gerar token")]
        [EndpointDescription("Este endpoint gera um token (GUID) no banco de dados do Smart, na tabela GRW, para que seja possível utilizar os serviços de APIs compatíveis, geralmente passando o token no header do request na propriedade X-AUTH-TOKEN. Os tokens de autenticação normalmente são válidos somente no dia em que foram gerados, à critério da API que faz a validação. Em caso de sucesso, será retornado no JSON dentro do campo \"detalhes\" o token no seguinte formato: {00000000-0000-0000-0000-000000000000}.\n\nConfigurações relevantes no smart.ini:\n\nA prioridade das configurações é: primeiro na tabela INI da base Smart; depois no arquivo smart.ini do servidor.\r\n\n\n[SMART] USR_EXP_PR = Define em quantos dias a senha deve expirar após a última alteração. Só tem efeito se na tabela USR a coluna USR_IND_SENHA_EXPIRA estiver com o valor \"S\".\n\n[SMART] TIPO_HASH = Define o algoritmo de hash usado na senha. Só tem efeito se na tabela USR a coluna USR_SENHA_HASH estiver preenchida.\n\nIMPORTANTE: Quando a coluna USR_SENHA_HASH estiver preenchida em USR, ela deve conter o hash do login concatenado com a senha, sem espaços antes nem depois, na codificação ANSI (Windows-1252). Essa é a mesma forma que o hash é gerado pelo CADGF no cadastro de usuário.Exemplo, se login for \"teste\" e senha for \"123\", o hash precisa ser gerado da string \"teste123\". Esse hash precisa ser gerado pelo mesmo algoritmo que estiver na configuração TIPO_HASH. Caso contrário, será retornado o erro de “senha inválida”.\n\nAlgoritmos suportados no hash de login + senha: MD5, SHA1, SHA2 ou SHA256")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status422UnprocessableEntity, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized, "application/json")]
        public async Task<ApiResponse> Login(LoginRequestData dto)
        {
            // The specific exception types must be caught before the final catch of Exception. C#
            // rejects a catch clause placed after one that already handles a base type, so any new
            // specific handler must go above the last block.
            try
            {
                // The Value of the returned token is sent as the detail payload of the success
                // response through LoginSuccessful.
                var token = await _tokenService.GenerateToken(dto);
                return LoginSuccessful(token.Value);                
            }
            catch (DatabaseException e)
            {
                return DatabaseConnectionError(e);
            }
            catch (MissingDataException e)
            {
                return MissingData(e);
            }
            catch (UserNotFoundException e)
            {
                // An unknown login is reported as 404. A user who exists but is rejected is
                // reported as 401 in the blocks below.
                return NotFound(e);
            }
            catch (UserDeactivatedException e)
            {
                // Deactivated users, wrong passwords and expired passwords each have their own
                // block but all return 401. CreateSession gets the same result with a single
                // filtered catch.
                return Unauthorized(e);
            }
            catch (WrongPasswordException e)
            {
                return Unauthorized(e);
            }
            catch (ExpiredPasswordException e)
            {
                return Unauthorized(e);
            }
            catch (Exception e)
            {
                // Any exception not listed above, including ones the services do not declare,
                // becomes an unexpected-error response instead of propagating.
                return UnexpectedError(e);
            }
        }

        [HttpPost]
        [Route("Session")]
        [EndpointSummary("Criar sessão")]
        [EndpointDescription("Efetua login de usuário com gerenciamento de sessão. Em caso de sucesso no login, retorna o ID da sessão, que corresponde ao ID do registro que foi inserido na tabela GR_SES.")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status422UnprocessableEntity, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized, "application/json")]
        public async Task<ApiResponse> CreateSession(LoginRequestData dto)
        {
            try
            {
                // The flag is checked inside the try and before any service call. When management
                // is disabled, the request gets a 400 from the SessionManagementDisabledException
                // handler and touches no database.
                AssertSessionManagementIsEnabled();

                // The current HttpContext is passed along with the credentials. The service's
                // result object becomes the detail payload of a 200 response carrying the
                // CreateSessionSuccessful message.
                SessionCreateResponseData result = await _sessionService.CreateSession(dto, HttpContext);                
                return new ApiResponse(Response, StatusCodes.Status200OK, Resource.CreateSessionSuccessful, result);
            }
            catch (SessionManagementDisabledException e)
            {
                return BadRequest(e);
            }
            catch (DatabaseException e)
            {
                return DatabaseConnectionError(e);
            }
            catch (MissingDataException e)
            {
                return MissingData(e);
            }
            catch (UserNotFoundException e)
            {
                return NotFound(e);
            }
            catch (Exception e) when (e is UserDeactivatedException or WrongPasswordException or ExpiredPasswordException)
            {
                // The exception filter sends the three rejection types to one 401 response.
                // Because the filter runs before this catch is entered, any other exception skips
                // it and reaches the general handler below.
                return Unauthorized(e);
            }
            catch (Exception e)
            {
                return UnexpectedError(e);
            }
        }

        [HttpGet]
        [Route("Session/{sessionId}")]
        [EndpointSummary("Encontrar sessão")]
        [EndpointDescription("Busca os dados de uma sessão ativa existente através do ID da sessão." + 
            "Retorna status 404 caso a sessão com o ID informado não seja encontrada, ou caso ela não esteja ativa.")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status422UnprocessableEntity, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized, "application/json")]
        public async Task<ApiResponse> FindSession([Description("ID da sessão, que deve corresponder ao ID do registro na tabela GR_SES que foi inserido no momento em que a sessão foi criada")] int sessionId)
        {
            try
            {
                AssertSessionManagementIsEnabled();

                // The id from the route is wrapped in SessionFindRequestData, the same type that
                // UpdateSession and EndSession receive in the request body. This gives all three
                // session lookups the same shape of input.
                var result = await _sessionService.FindSession(new SessionFindRequestData(sessionId));
                return Success(result);
            }
            catch (SessionManagementDisabledException e)
            {
                return BadRequest(e);
            }
            catch (DatabaseException e)
            {
                return DatabaseConnectionError(e);
            }
            catch (MissingDataException e)
            {
                return MissingData(e);
            }
            catch (SessionNotFoundException e)
            {
                // According to the endpoint description, this covers both a missing session and
                // one that is no longer active.
                return NotFound(e);
            }
            catch (Exception e)
            {
                return UnexpectedError(e);
            }
        }

        [HttpPut]
        [Route("Session/Update")]
        [EndpointSummary("Atualizar sessão")]
        [EndpointDescription("Atualiza uma sessão de usuário, para evitar que ela seja encerrada automaticamente por inatividade. Retorna status 404 caso a sessão com o ID informado não seja encontrada, ou caso ela não esteja ativa.")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status422UnprocessableEntity, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized, "application/json")]
        public async Task<ApiResponse> UpdateSession(SessionFindRequestData dto)
        {
            try
            {
                AssertSessionManagementIsEnabled();

                // No result is read from the update. Success is signalled only by the call
                // returning without throwing, and the response carries a fixed message.
                await _sessionService.UpdateSession(dto);
                return Success(Resource.UpdateSessionSuccessful);
            }
            catch (SessionManagementDisabledException e)
            {
                return BadRequest(e);
            }
            catch (DatabaseException e)
            {
                return DatabaseConnectionError(e);
            }
            catch (MissingDataException e)
            {
                return MissingData(e);
            }
            catch (SessionNotFoundException e)
            {
                return NotFound(e);
            }
            catch (Exception e)
            {
                return UnexpectedError(e);
            }
        }

        [HttpPut]
        [Route("Session/End")]
        [EndpointSummary("Encerrar sessão")]
        [EndpointDescription("Finaliza uma sessão de usuário. Retorna status 404 caso a sessão com o ID informado não seja encontrada, ou caso ela não esteja ativa.")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status400BadRequest, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status500InternalServerError, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status422UnprocessableEntity, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status404NotFound, "application/json")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status401Unauthorized, "application/json")]
        public async Task<ApiResponse> EndSession(SessionFindRequestData dto)
        {
            try
            {
                AssertSessionManagementIsEnabled();

                // As with the update, a normal return means the session was ended, and
                // SessionNotFoundException below covers unknown or inactive ids.
                await _sessionService.EndSession(dto);
                return Success(Resource.EndSessionSuccessful);
            }
            catch (SessionManagementDisabledException e)
            {
                return BadRequest(e);
            }
            catch (DatabaseException e)
            {
                return DatabaseConnectionError(e);
            }
            catch (MissingDataException e)
            {
                return MissingData(e);
            }
            catch (SessionNotFoundException e)
            {
                return NotFound(e);
            }
            catch (Exception e)
            {
                return UnexpectedError(e);
            }
        }

        [HttpGet]
        [Route("Test")]
        [EndpointSummary("Testar acesso à API")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        public ApiResponse Test()
        {
            // This endpoint has no dependencies and no try block, so it checks only that the
            // application is reachable and routing works.
            return Success("Está funcionando OK!");
        }

        [HttpGet]
        [Route("TestBanco")]
        [EndpointSummary("Testar acesso à base da API")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        public async Task<ApiResponse> TesteBanco()
        {
            try
            {
                // A false result and an exception thrown by VerificarConexao both end in the same
                // catch. Either way the caller gets 400 "Sem conexão!", and the details of any
                // exception are dropped.
                var result = await _verificaConexao.VerificarConexao();
                if (result)
                {
                    return new ApiResponse(Response, StatusCodes.Status200OK, "Teste conectado");
                }
                else
                {
                    // This throw exists only to jump to the catch below, so the false case shares
                    // the failure response.
                    throw new Exception();
                }
            }
            catch (Exception)
            {
                return new ApiResponse(Response, StatusCodes.Status400BadRequest, "Sem conexão!");
            }
        }

        [HttpGet]
        [Route("Versao")]
        [EndpointSummary("Obter versão da API")]
        [ProducesResponseType(typeof(ApiResponse), StatusCodes.Status200OK, "application/json")]
        public string Versao()
        {
            // Unlike the other actions, this one returns a plain string, not an ApiResponse, and
            // has no try block. An exception from GetVersao therefore goes to the framework's
            // error handling.
            return _verificaConexao.GetVersao();
        }

        // Como o gerenciamento de sessão é opcional, pode ser que esteja desativado via configuração
        private static void AssertSessionManagementIsEnabled()
        {
            // The value is read on every call, not cached, so a change to the
            // SessionManagement:Enabled setting takes effect on the next session request. The
            // method is static because it uses no controller state.
            bool sessionManagementEnabled = AppSettings.GetBool("SessionManagement", "Enabled");
            if (!sessionManagementEnabled)
            {
                throw new SessionManagementDisabledException();
            }
        }

        /// <summary>
        /// The token string is sent as the detail payload with status 200 and the LoginSuccessful
        /// message.
        /// </summary>
        private ApiResponse LoginSuccessful(string token)
        {
            return new ApiResponse(Response, StatusCodes.Status200OK, Resource.LoginSuccessful, token);
        }

        /// <summary>
        /// The exception's Message is placed in the response details with status 500, so the
        /// database error text reaches the client.
        /// </summary>
        private ApiResponse DatabaseConnectionError(DatabaseException e)
        {
            return new ApiResponse(Response, StatusCodes.Status500InternalServerError, Resource.DatabaseConnectionError, e.Message);
        }        
    }
}
