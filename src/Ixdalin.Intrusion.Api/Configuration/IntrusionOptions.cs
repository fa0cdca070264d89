/*
 * Holds the intrusion service settings; ValidateOptions throws when AuthorityUrl is null or empty,
 * and IsPanelControlEnabled is only stored here.
 */
using System;

namespace Ixdalin.Intrusion.Api.Configuration
{
    internal class IntrusionOptions
    { 
        public string AuthorityUrl { get; set; }

        public bool IsPanelControlEnabled { get; set; }

        public void ValidateOptions()
        {
            if (String.IsNullOrEmpty(AuthorityUrl))
            {
                throw new Exception("No authority endpoint was configured");
            }
        }
    }
}
