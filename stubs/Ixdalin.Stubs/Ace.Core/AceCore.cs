// Stand-in for the ACE platform libraries (Ixdalin.Ace.Core, Ixdalin.Ace.Hosting, Ixdalin.Core): the cipher,
// the database options and connection string, the culture, the log path and the panel product ids.
using System;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Ixdalin.Ace.Core.Extensions
{
    public static class CryptExtensions
    {
        private const string Prefix = "crypt:";
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("Ixdalin.Ace.Core"));

        /// <summary>
        /// The platform's symmetric cipher: encrypts plain text, and decrypts text that it encrypted itself.
        /// </summary>
        public static string Crypt(this string text)
        {
            if (text is null)
            {
                return null;
            }

            using var aes = Aes.Create();
            aes.Key = Key;
            if (text.StartsWith(Prefix, StringComparison.Ordinal))
            {
                var cipher = Convert.FromBase64String(text.Substring(Prefix.Length));
                return Encoding.UTF8.GetString(aes.DecryptCbc(cipher.AsSpan(16), cipher.AsSpan(0, 16)));
            }

            var iv = RandomNumberGenerator.GetBytes(16);
            var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), iv);
            var result = new byte[iv.Length + encrypted.Length];
            iv.CopyTo(result, 0);
            encrypted.CopyTo(result, iv.Length);
            return Prefix + Convert.ToBase64String(result);
        }
    }
}

namespace Ixdalin.Ace.Core.Queries
{
    public interface IConnectionStringProvider
    {
        string GetConnectionString();
    }
}

namespace Ixdalin.Ace.Core.Authentication
{
    /// <summary>
    /// The secret of the AMS API (not used by the intrusion service).
    /// </summary>
    public interface IApiSecretProvider
    {
    }
}

namespace Ixdalin.Ace.Hosting.Authentication
{
    public class ApiSecretProvider : Ixdalin.Ace.Core.Authentication.IApiSecretProvider
    {
    }
}

namespace Ixdalin.Ace.Hosting.Queries
{
    /// <summary>
    /// The ACE database connection.
    /// </summary>
    public class DatabaseOptions
    {
        public string ConnectionString { get; set; }

        public bool TrustDbCertificate { get; set; }

        public string InitialCatalog { get; set; }

        /// <summary>
        /// Reads the options of the local ACE installation from the Windows registry; there is none elsewhere.
        /// </summary>
        public void LoadOptionsFromRegistry()
        {
        }
    }
}

namespace Ixdalin.Ace.Hosting.Common
{
    public static class ConnectionStringHelper
    {
        /// <summary>
        /// Completes an ACE connection string with the certificate trust and the initial catalog.
        /// </summary>
        public static string TransformAceConnectionString(string connectionString, bool trustCertificate, string initialCatalog)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
            if (!string.IsNullOrEmpty(initialCatalog))
            {
                builder["Initial Catalog"] = initialCatalog;
            }

            if (trustCertificate)
            {
                builder["TrustServerCertificate"] = true;
            }

            return builder.ConnectionString;
        }
    }
}

namespace Ixdalin.Ace.Hosting.Configuration
{
    public interface ICultureProvider
    {
        CultureInfo GetCulture();
    }

    /// <summary>
    /// The culture that ACE is set to; here the culture of the process.
    /// </summary>
    public class AceCultureProvider : ICultureProvider
    {
        public CultureInfo GetCulture() => CultureInfo.CurrentCulture;
    }
}

namespace Ixdalin.Ace.Hosting.Constants
{
    public static class PathConstants
    {
        public static readonly string LogPath = Path.Combine(AppContext.BaseDirectory, "Logs");
    }
}

namespace Ixdalin.Core.Enumerations
{
    /// <summary>
    /// The product ids of the B-series intrusion panels.
    /// </summary>
    public enum ProductIds
    {
        B3512,
        B4512,
        B5512,
        B6512,
        B8512,
        B9512,
    }
}
