/*
 * Streams every ACE panel credential as an SDK credential, turning the stored panel type text into
 * a product id name. Credentials are converted one at a time as they arrive, and a panel type with
 * no matching product id throws and stops the whole enumeration at that item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Ixdalin.Core.Enumerations;
using Ixdalin.Intrusion.Ace.Integration.Services;
using Ixdalin.Intrusion.Api.Configuration;
using Ixdalin.Intrusion.Sdk.Integration.Models;
using Microsoft.Extensions.Logging;
using AcePanelCredential = Ixdalin.Intrusion.Ace.Integration.Models.PanelCredential;
using PanelCredential = Ixdalin.Intrusion.Sdk.Integration.Models.PanelCredential;

namespace Ixdalin.Intrusion.Api.Application.Services.Panels
{
    internal class PanelCredentialService : IPanelCredentialService
    {
        private readonly ILogger<PanelCredentialService> _logger;
        private readonly IntrusionOptions _options;
        private readonly IAcePanelCredentialService _credentialService;
        private readonly IAcePanelService _acePanelService;
        private readonly IAcePanelTypeService _acePanelTypeService;

        public PanelCredentialService(ILogger<PanelCredentialService> logger, IntrusionOptions options, IAcePanelCredentialService credentialService, IAcePanelService acePanelService, IAcePanelTypeService acePanelTypeService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _options = options ?? throw new ArgumentNullException(nameof(options));
            _credentialService = credentialService ?? throw new ArgumentNullException(nameof(credentialService));
            _acePanelService = acePanelService ?? throw new ArgumentNullException(nameof(acePanelService));
            _acePanelTypeService = acePanelTypeService ?? throw new ArgumentNullException(nameof(acePanelTypeService));
        }

        public async IAsyncEnumerable<PanelCredential> GetAllAsync()
        {
            await foreach (var ace in _credentialService.GetAllPanelCredentialsAsync())
            {
                // The SDK credential takes the same fields in order, with only the panel type
                // converted.
                yield return new PanelCredential(ace.PanelId, ace.PanelName, ace.PanelDivision, ace.IpAddress, ace.Port, ace.PassCode, ConvertPanelTypeToProductId(ace.PanelType));
            }
        }
        
        /// <summary>
        /// Parses case-insensitively as a ProductIds name; on failure, drops one trailing "G" and
        /// retries. For example "ABCGG" tries "ABCGG", then "ABCG", then "ABC", and throws if none
        /// match, or once no trailing G is left, as with the empty string.
        /// </summary>
        private static string ConvertPanelTypeToProductId(string panelType)
        {
            if (Enum.TryParse<ProductIds>(panelType, true, out var productId))
            {
                return productId.ToString();
            }

            // The "G" check ignores case, so a trailing "g" is stripped too.
            if (panelType.EndsWith("G", true, CultureInfo.CurrentCulture))
            {
                return ConvertPanelTypeToProductId(panelType[..^1]);
            }
            
            throw new InvalidOperationException("There is no product id for the given panel type");
        }
    }
}
