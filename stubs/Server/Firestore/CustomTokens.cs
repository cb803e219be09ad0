// Stand-in for Firebase Auth's custom tokens: signed tokens that name a uid.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Zalnevan.Server
{
    /// <summary>Custom sign-in tokens that name a uid, signed with a key made when the server starts.</summary>
    public static class CustomTokens
    {
        private static readonly byte[] Key = RandomNumberGenerator.GetBytes(32);

        public static string Create(string uid)
        {
            var body = Convert.ToBase64String(Encoding.UTF8.GetBytes(uid));
            return body + "." + Sign(body);
        }

        /// <summary>Returns the uid the token names, or null when the token is not one of ours.</summary>
        public static string Verify(string token)
        {
            var parts = (token ?? "").Split('.');
            if (parts.Length != 2 || parts[1] != Sign(parts[0]))
                return null;
            return Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
        }

        private static string Sign(string body)
        {
            using var hmac = new HMACSHA256(Key);
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(body)));
        }
    }
}
