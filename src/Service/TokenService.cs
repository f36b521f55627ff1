/*
 * Issues an access token for a login. The validator runs first, and any exception it throws stops
 * the method before anything is stored. Two new GUID-based values are then saved together with the
 * login in a Grw record with app "WebService" and status "A", and only the access token is
 * returned to the caller.
 */
using APIUtils.Database.Smart.Model;
using APIUtils.Database.Smart.Repository.Interface;
using AuthenticationWebAPI.Exceptions;
using AuthenticationWebAPI.JsonModels;
using AuthenticationWebAPI.Service.Interface;
using AuthenticationWebAPI.Util;

namespace AuthenticationWebAPI.Service;

public class TokenService : ITokenService
{
    ILoginValidatorService validatorService;
    ILoginRepository loginRepo;

    public TokenService(ILoginValidatorService validatorService, ILoginRepository loginRepo)
    {
        this.validatorService = validatorService;
        this.loginRepo = loginRepo;
    }

    public async Task<Token> GenerateToken(LoginRequestData model)
    {
        await validatorService.Validate(model);

        var token = new Token();
        // The second value is persisted only as GrwGuidRenew and is never returned from this
        // method.
        var refresh = new Token();

        Grw grw = new Grw
        {
            GrwUsrLogin = model.Login,
            GrwGuid = token.Value,
            GrwGuidRenew = refresh.Value,
            GrwApp = "WebService",
            GrwStatus = "A",
            GrwDthr = DateTime.Now,
            GrwGrSesId = null
        };

        await loginRepo.Add(grw);

        return token;
    }
}
