// Stand-in for APIUtils, the maker's shared library: the Smart tables' models that the project uses.
namespace APIUtils.Database.Smart.Model;

public class Usr
{
    public string UsrLogin { get; set; } = string.Empty;
    public string? UsrPsv { get; set; }
    public string? UsrCod { get; set; }
    public string? UsrNome { get; set; }
    public string? UsrGrp { get; set; }
    public string? UsrStrCod { get; set; }
    public string? UsrStatus { get; set; }
    public string? UsrSenha { get; set; }
    public string? UsrSenhaHash { get; set; }
    public string? UsrIndSenhaExpira { get; set; }
    public DateTime? UsrDtAlterSenha { get; set; }
}

public class GrSes
{
    public int GrSesId { get; set; }
    public string? GrSesEqpNome { get; set; }
    public string? GrSesAplCod { get; set; }
    public string? GrSesVersao { get; set; }
    public int GrSesPid { get; set; }
    public string? GrUsrLogin { get; set; }
    public DateTime GrSesDthrIni { get; set; }
    public DateTime? GrSesDthrFim { get; set; }
    public string? GrSesStatus { get; set; }
    public string? GrSesUserRede { get; set; }
    public int? GrSesSid { get; set; }
    public DateTime? GrSesDthrPulso { get; set; }
    public string? GrSesKillObs { get; set; }
    public DateTime? GrSesKillDthr { get; set; }
    public string? GrSesServerName { get; set; }
    public string? GrSesRemoteAddr { get; set; }
    public string? GrSesMsgUsr { get; set; }
    public string? GrSesBrowser { get; set; }
}

public class Grw
{
    public string? GrwUsrLogin { get; set; }
    public string? GrwGuid { get; set; }
    public string? GrwGuidRenew { get; set; }
    public string? GrwApp { get; set; }
    public string? GrwStatus { get; set; }
    public DateTime GrwDthr { get; set; }
    public int? GrwGrSesId { get; set; }
}

public class Lwl
{
    public string? LwlB2bPadrao { get; set; }
    public string? LwlUsrLogin { get; set; }
    public string? LwlMsg { get; set; }
}
