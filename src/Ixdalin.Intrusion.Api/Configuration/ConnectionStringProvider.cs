/*
 * Supplies the database connection string held in DatabaseOptions, and rejects a null or empty
 * value when the provider is constructed.
 */
using System;
using Ixdalin.Ace.Core.Queries;
using Ixdalin.Ace.Hosting.Queries;

namespace Ixdalin.Intrusion.Api.Configuration
{
    internal class ConnectionStringProvider : IConnectionStringProvider
    {
        private readonly DatabaseOptions _options;

        public ConnectionStringProvider(DatabaseOptions options)
        {
            // Because the check runs here, a missing setting fails when the provider is built
            // rather than when a query first asks for the string.
            if (string.IsNullOrEmpty(options.ConnectionString))
            {
                throw new ArgumentException("Connection string cannot be empty!", nameof(options));
            }

            _options = options;
        }

        public string GetConnectionString()
        {
            return _options.ConnectionString;
        }
    }
}
