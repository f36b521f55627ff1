/*
 * Encodes and hashes passwords for login checks. Two reversible character encodings reproduce
 * stored password formats. HashLoginAndPassword hashes the login followed by the password with the
 * algorithm named in the INI settings, defaulting to MD5. LoginValidatorService compares the
 * results as exact strings, so the output format of each method matters.
 */
using APIUtils.Settings;
using System.Text;
using System.Security.Cryptography;

namespace AuthenticationWebAPI.Util;

public static class Crypto
{
    public const string SHA256 = "SHA256";
    public const string SHA2 = "SHA2";
    public const string MD5 = "MD5";

    /// <summary>
    /// Específico para senhas utilizadas no login de usuário no Smart
    /// </summary>
    /// <param name="password">Senha que deve ser criptografada</param>
    /// <returns>Senha criptografada</returns>
    public static string EncryptPassword(string password)
    {
        var key = "ENCRYPTION_KEY";

        StringBuilder result = new StringBuilder();

        int cont = 0;
        int keyLength = key.Length;

        for (int i = 0; i < password.Length; i++)
        {
            int nChar = password[i];
            int chave = key[cont];

            // Each character is shifted by the key character at the same position, cycling through
            // the key, and cut to its low 8 bits, so every output character falls in 0–255.
            nChar += chave;

            char aux = (char)(nChar & 0xFF);

            result.Append(aux);

            cont = cont + 1;

            if (cont >= keyLength)
            {
                cont = 0;
            }
        }

        return result.ToString();
    }

    /// <summary>
    /// Específico para senhas utilizadas no login de usuário no Smart, para fazer login em ambos
    /// os sitemas utilizando o próprio PowerBuilder uma senha de mesmo valor é capaz de funcionar
    /// </summary>
    /// <param name="login">Login do usuário desejado</param>
    /// <param name="password">Senha do usuário desejado</param>
    /// <returns>Senha criptografada que é válida tanto em SMART quanto na WEB</returns>
    public static string EncryptLoginAndPassword(string login, string password)
    {
        StringBuilder result = new StringBuilder();

        var loginLength = login.Length;

        for (int i = 0; i < password.Length; i++)
        {
            char currentChar = password[i];
            int passwordChar = currentChar;
            int loginChar = login[i % loginLength];
            // Example: login "a" (97) and password "B" (66) at i=0 give shift (0+1+97)%10 = 8 and
            // a result of 94-(66-44)-8 = 64, which is "@".
            int shift = i + 1 + loginChar;
            shift %= 10;
            int encryptedChar = 94 - (passwordChar - 44) - shift;

            // Characters outside 41–93, or whose result would leave that range, are copied
            // unchanged, so the output always has the same length as the password.
            if (passwordChar >= 41 && passwordChar <= 93 && encryptedChar >= 41 && encryptedChar <= 93)
            {
                result.Append((char)encryptedChar);
            }
            else
            {
                result.Append(currentChar);
            }
        }
        return result.ToString();
    }

    public static async Task<string> HashLoginAndPassword(IIniService smartIni, string login, string password)
    {
        var loginWithPassword = login + password;
        var algo = await smartIni.FindBySectionAndKey("SMART", "TIPO_HASH", MD5);

        return ComputeHash(loginWithPassword, algo);
    }

    public static string ComputeHash(string input, string algo)
    {
        // The text is turned into Windows-1252 bytes, so a hash matches one stored by other code
        // only if that code used the same encoding.
        var bytes = Encoding.GetEncoding("Windows-1252").GetBytes(input);
        string upperAlgo = algo.ToUpperInvariant();

        byte[] hashBytes;
        // The algorithm name is matched case-insensitively: "SHA2" and "SHA256" both mean SHA-256,
        // "MD5" means MD5, and any other name falls back to SHA-1.
        switch (upperAlgo)
        {
            case SHA2:
            case SHA256:
                hashBytes = System.Security.Cryptography.SHA256.HashData(bytes);
                break;
            case MD5:
                hashBytes = System.Security.Cryptography.MD5.HashData(bytes);
                break;
            default:
                hashBytes = System.Security.Cryptography.SHA1.HashData(bytes);
                break;
        }

        StringBuilder sb = new StringBuilder();
        foreach (var b in hashBytes)
        {
            // Each byte becomes two lowercase hex digits; for example, 10 gives "0a". MD5
            // therefore yields 32 characters, SHA-1 40 and SHA-256 64.
            sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }
}
