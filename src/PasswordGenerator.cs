using System.Security.Cryptography;

public static class PasswordGenerator
{
    private const string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// Letters and digits from the cryptographic random number generator.
    /// </summary>
    public static string GetRandomAlphanumericString(int length)
    {
        char[] result = new char[length];
        for (int i = 0; i < length; i++)
        {
            result[i] = characters[RandomNumberGenerator.GetInt32(characters.Length)];
        }
        return new string(result);
    }
}
