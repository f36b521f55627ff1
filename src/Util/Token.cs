namespace AuthenticationWebAPI.Util;

public class Token
{
    public string Value { get; private set; }

    /// <summary>
    /// Value is a new uppercase GUID wrapped in braces, 38 characters in total.
    /// </summary>
    public Token()
    {
        // Generate a new token using Guid.NewGuid()
        Value = "{" + Guid.NewGuid().ToString().ToUpper() + "}";
    }
}
