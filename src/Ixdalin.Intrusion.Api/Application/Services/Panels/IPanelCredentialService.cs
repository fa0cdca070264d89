/*
 * Contract that streams panel credentials asynchronously as an async enumerable.
 */
using Ixdalin.Intrusion.Sdk.Integration.Models;
using System.Collections.Generic;

namespace Ixdalin.Intrusion.Api.Application.Services.Panels
{
    public interface IPanelCredentialService
    {
        IAsyncEnumerable<PanelCredential> GetAllAsync();
    }
}
