/*
 * Lists every tag known to the repository as lookup values for the Lookup Tags action, opening a
 * connection through the shared connector on each call and mapping errors to status results.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Lookup;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Laserfiche.Service.Actions
{
    [ActionDescriptor("Tag", "Lookup Tags", Description = "Lookup tag names.")]
    class TagLookupProvider : ILookup
    {
        private readonly Connector _connector;

        public TagLookupProvider(Connector connector)
        {
            _connector = connector;
        }

        #region IActionProvider Members

        /// <summary>
        /// No lookup settings are defined, so the lookup runs with connection settings alone.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings lookup_settings)
        {
            return true;
        }

        public async Task<LookupValuesResult> LookupValuesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings lookup_settings, CancellationToken cancellation_token)
        {
            try
            {
                using (var connection = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    var results = from i in connection.Instance.GetAllTags()
                                  select new LookupValue
                                  {
                                      // The display name pairs name and description, while the
                                      // stored value is the name alone. For example, tag "Legal"
                                      // with description "Hold" shows "Legal - Hold" and stores
                                      // "Legal"; an empty description still leaves the trailing "
                                      // - ".
                                      Name = $"{i.Name} - {i.Description}",
                                      Value = i.Name
                                  };

                    return new LookupValuesResult(StatusCodes.CONTINUE, results);
                }
            }
            catch (RuntimeNotFoundException rex)
            {
                return new LookupValuesResult(StatusCodes.FAIL, rex.Message);
            }
            catch (AuthenticationException aex)
            {
                // Only authentication failures map to UNAUTHORIZED; runtime-not-found and all
                // other exceptions become FAIL with the exception message.
                return new LookupValuesResult(StatusCodes.UNAUTHORIZED, aex.Message);
            }
            catch (Exception ex)
            {
                return new LookupValuesResult(StatusCodes.FAIL, ex.Message);
            }
        }
        #endregion
    }
}
