using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace ServicioDatos.Azure.Code
{
    /// <summary>
    /// Claves de los usuarios tal como se guardan en DS_PASS
    /// </summary>
    public static class Password
    {
        /// <summary>
        /// SHA-256 de la clave (UTF-8) en hexadecimal, en minúsculas: 64 caracteres
        /// </summary>
        public static string HexString(string clave)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(clave)).Select(b => b.ToString("x2")));
        }
    }
}
