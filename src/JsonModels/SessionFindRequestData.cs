using System.ComponentModel;

namespace AuthenticationWebAPI.JsonModels;

/// <summary>
/// Request body for looking up a session by the numeric id that was returned when the session was
/// created.
/// </summary>
public class SessionFindRequestData
{
    public SessionFindRequestData(int sessionId)
    {
        this.SessionId = sessionId;
    }

    [Description("ID da sessão, que deve corresponder ao ID do registro na tabela GR_SES que foi inserido no momento em que a sessão foi criada")]
    public int SessionId { get; set; }
}
