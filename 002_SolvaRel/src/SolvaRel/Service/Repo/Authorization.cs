using System;
using System.Security.Cryptography;
using System.Text;

namespace SolvaRel.Service.Repo
{
    /// <summary>
    /// Signs a request to the asset service: an HMAC-SHA256 of tenant, method and path, keyed by
    /// the repository's secret key, sent with its access key.
    /// </summary>
    internal class Authorization
    {
        public static Authorization Instance { get; } = new Authorization();

        public string GetToken(string tenant, string httpMethod, string path, string accessKey, string secretKey)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey ?? string.Empty)))
            {
                var signature = hmac.ComputeHash(Encoding.UTF8.GetBytes($"{tenant}\n{httpMethod}\n{path}"));
                return $"{accessKey}:{Convert.ToBase64String(signature)}";
            }
        }
    }
}
