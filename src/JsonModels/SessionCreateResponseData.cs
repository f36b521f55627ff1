/*
 * Response returned after a session is created, carrying only the new session id.
 */
using System.ComponentModel;

namespace AuthenticationWebAPI.JsonModels;

public class SessionCreateResponseData
{
    public SessionCreateResponseData(int sessionId)
    {
        this.SessionId = sessionId;
    }

    [Description("ID da sessão, que corresponde ao ID do registro que foi inserido na tabela GR_SES")]
    public int SessionId { get; set; }
}
