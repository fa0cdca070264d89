/*
 * Checks each MediatR request against its FluentValidation validators before the handler runs, and
 * stops the pipeline with a domain exception when any rule fails.
 */
#pragma warning disable 1591
using FluentValidation;
using MediatR;
using Ixdalin.Intrusion.Domain.Exceptions;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Ixdalin.Intrusion.Api.Application.Behaviors
{
    [ExcludeFromCodeCoverage]
    internal class ValidatorBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    {
        private readonly IValidator<TRequest>[] _validators;

        public ValidatorBehavior(IValidator<TRequest>[] validators) => _validators = validators;

        public Task<TResponse> Handle(TRequest request, CancellationToken cancellationToken, RequestHandlerDelegate<TResponse> next)
        {
            // Runs every validator synchronously and flattens their errors into one list, dropping
            // nulls; with no validators the list is empty and the request passes.
            var failures = _validators
                .Select(validator => validator.Validate(request))
                .SelectMany(result => result.Errors)
                .Where(error => error != null)
                .ToList();

            if (failures.Count > 0)
            {
                // The individual failures stay reachable through the inner ValidationException,
                // while the outer message names only the request type.
                throw new IntrusionDomainException($"Command Validation Errors for type {typeof(TRequest).Name}", new ValidationException("Validation exception", failures));
            }

            return next();
        }
    }
}
