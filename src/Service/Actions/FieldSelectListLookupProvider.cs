/*
 * Returns the selectable values of one list field in a named template, for the Lookup Field Select
 * List action. SettingDefinitions registers two text settings under the TEMPLATE and LIST_FIELD
 * keys, and LookupValuesAsync reads them back by the same keys. Renaming a constant therefore
 * changes both sides at once. Failures come back as status results rather than exceptions.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Lookup;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Laserfiche.Service.Actions
{
    [ActionDescriptor("FieldSelectList", "Lookup Field Select List", Description = "Lookup field list values.")]
    class FieldSelectListLookupProvider : ILookup
    {
        // Parameter names
        private const string TEMPLATE = "Template";
        /// <summary>
        /// These constants serve as setting keys in both methods; TEMPLATE is also used as its own
        /// display label.
        /// </summary>
        private const string LIST_FIELD = "ListField";

        private readonly Connector _connector;

        public FieldSelectListLookupProvider(Connector connector)
        {
            _connector = connector;
        }

        #region IActionProvider Members

        public bool SettingDefinitions(IContext context, ISettings lookup_settings)
        {
            lookup_settings.AddTextSetting(TEMPLATE, TEMPLATE, "Enter the name of the template the list field belongs to");
            lookup_settings.AddTextSetting(LIST_FIELD, "List Field", "Enter the name of the template field to get the list values from");

            return true;
        }

        public async Task<LookupValuesResult> LookupValuesAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings lookup_settings, CancellationToken cancellation_token)
        {
            try
            {
                using (var connection = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    var template = lookup_settings[TEMPLATE].Value;
                    var field = lookup_settings[LIST_FIELD].Value;

                    // Null, empty or whitespace-only names are rejected, logged as errors and
                    // returned as FAIL before the repository is queried. The template is checked
                    // first, so when both are blank only the template message is reported.
                    if (string.IsNullOrWhiteSpace(template))
                    {
                        context.LogDebugMessage(LogLevel.Error, "Template name must not be blank");

                        return new LookupValuesResult(StatusCodes.FAIL, "Template name must not be blank");
                    }

                    if (string.IsNullOrWhiteSpace(field))
                    {
                        context.LogDebugMessage(LogLevel.Error, "Field name must not be blank");

                        return new LookupValuesResult(StatusCodes.FAIL, "Field name must not be blank");
                    }

                    // Each list entry becomes a lookup value whose display name and stored value
                    // are the same string.
                    var results = from i in connection.Instance.GetFieldListValues(template, field)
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
                // Handlers run from most to least specific: a missing runtime gives FAIL, an
                // authentication failure gives UNAUTHORIZED, and anything else gives FAIL with its
                // message.
                return new LookupValuesResult(StatusCodes.FAIL, rex.Message);
            }
            catch (AuthenticationException aex)
            {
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
