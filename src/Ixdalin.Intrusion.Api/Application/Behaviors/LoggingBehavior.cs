/*
 * Wraps every MediatR request: logs the request type at debug level, awaits the rest of the
 * pipeline, then logs again and returns the response unchanged.
 */
#pragma warning disable 1591
using MediatR;
using Microsoft.Extensions.Logging;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Behaviors
{
    [ExcludeFromCodeCoverage]
    internal class LoggingBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly ILogger<LoggingBehavior<TRequest, TResponse>> _logger;

        public LoggingBehavior(ILogger<LoggingBehavior<TRequest, TResponse>> logger) => _logger = logger;

        public async Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next)
        {
            _logger.LogDebug("Handling {0}", typeof(TRequest).Name);
            // If a later handler throws, the exception propagates and the second log line is
            // skipped.
            var response = await next();
            // Only the response type's name is logged, never the response value.
            _logger.LogDebug("Handled {0} - response: {1}", typeof(TRequest).Name, typeof(TResponse).Name);

            return response;
        }
    }
}
