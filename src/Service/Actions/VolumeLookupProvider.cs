/*
 * Returns the repository's volume names as lookup values for the Lookup Volumes action. A
 * connection is requested from the shared connector on every call and disposed at the end, and
 * exceptions are reported as status results.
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
    [ActionDescriptor("Volume", "Lookup Volumes", Description = "Lookup volume names.")]
    class VolumeLookupProvider : ILookup
    {
        private readonly Connector _connector;

        public VolumeLookupProvider(Connector connector)
        {
            _connector = connector;
        }

        #region IActionProvider Members

        /// <summary>
        /// No settings are registered, so only connection settings drive this lookup.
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
                    // Name and Value both hold the volume name, so what the user sees is exactly
                    // what is stored.
                    var results = from i in connection.Instance.GetVolumeNames()
                                  select new LookupValue
                                  {
                                      Name = i,
                                      Value = i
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
                // Authentication failures alone become UNAUTHORIZED; a missing runtime and every
                // other exception become FAIL carrying the exception message.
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
