/*
 * Offers the repository's link types as a lookup list for a connector action. It takes no settings
 * of its own. Each lookup borrows a pooled connection from the shared Connector, reads the link
 * type names and returns each name as both the display name and the stored value. Failures are
 * turned into status results the same way as in the browse provider: authentication problems
 * become AccessDenied and everything else becomes InvalidSettings.
 */
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Lookup;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.Laserfiche.Service.Actions
{
    [ActionDescriptor("LinkType", "Lookup Link Types", Description = "Lookup link types.")]
    class LinkTypeLookupProvider : ILookup
    {
        #region Fields

        private readonly Connector _connector;

        #endregion

        #region Constructors

        public LinkTypeLookupProvider(Connector connector)
        {
            _connector = connector;
        }

        #endregion

        #region ILookup Members

        public bool SettingDefinitions(IContext context, ISettings lookup_settings)
        {
            return true; // No settings
        }

        public async Task<LookupValuesResult> LookupValuesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings lookup_settings, CancellationToken cancellation_token)
        {
            try
            {
                using (var pooledConnection = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    // Name and Value are the same string, so whatever the user picks is stored as
                    // the link type name itself.
                    var link_types = pooledConnection.Instance.GetLinkTypes().Select(i => new LookupValue{Name = i, Value = i});
                    return new LookupValuesResult(StatusCodes.OK, link_types);
                }
            }
            catch (RuntimeNotFoundException ex)
            {
                return new LookupValuesResult(StatusCodes.InvalidSettings, ex.Message);
            }
            catch (AuthenticationException ex)
            {
                // Authentication failures are kept apart as AccessDenied; every other error falls
                // through to InvalidSettings below.
                return new LookupValuesResult(StatusCodes.AccessDenied, ex.Message);
            }
            catch (Exception ex)
            {
                return new LookupValuesResult(StatusCodes.InvalidSettings, ex.Message);
            }
        }

        #endregion
    }
}
