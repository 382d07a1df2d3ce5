// Stand-in for the Core's RijndaelAlgorithm. The constants the code hands it are its hidden strings;
// they are not decoded here, so Decrypt and Encrypt yield nothing and every key check they feed fails.
namespace PrivoLix.StyleGuard.Core
{
    public static class RijndaelAlgorithm
    {
        public static string Decrypt(string cipherText)
        {
            return null;
        }

        public static string Encrypt(string plainText)
        {
            return null;
        }
    }
}
