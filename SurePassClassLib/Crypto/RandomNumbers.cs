using System.Security.Cryptography;
using System.Text;

namespace SurePassClassLib.Crypto
{
    public class RandomNumbers
    {
        /// <summary>
        /// That many cryptographically random bytes as hex, two characters a byte.
        /// </summary>
        public static string GenRandomValue(int bytes)
        {
            byte[] random = new byte[bytes];
            using (var rng = RandomNumberGenerator.Create())
                rng.GetBytes(random);

            var hex = new StringBuilder(bytes * 2);
            foreach (byte b in random)
                hex.Append(b.ToString("x2"));
            return hex.ToString();
        }
    }
}
