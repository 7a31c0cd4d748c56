using System;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;

namespace PriraTor.Connectors.Laserfiche.Client
{
    /// <summary>
    /// A class that describes an PriraTor Laserfiche Connector.
    /// </summary>
    internal class Connector : IConnector
    {
        #region PRIVATE CONSTANTS

        private const string SERVER = "Server";
        private const string REPOSITORY = "Repository";
        private const string USERNAME = "UserName";
        private const string PASSWORD = "Password";
        private const string AUTH_METHOD = "AuthMethod";
        private const string PORT = "Port";
        private const string SECURE_PORT = "SecurePort";
        private const string USE_SSL = "UseSsl";

        /// <summary>
        /// This static array is initialised from constants, which are compile-time values, so it is
        /// already populated despite being declared first.
        /// </summary>
        private static string[] AUTH_METHODS = new string[]
        {
            AUTH_METHOD_LASERFICHE,
            AUTH_METHOD_WINDOWS
        };

        private const string AUTH_METHOD_LASERFICHE = "Laserfiche";
        private const string AUTH_METHOD_WINDOWS = "Windows";
        #endregion

        #region PRIVATE FIELDS

        /// <summary>
        /// The pool is created lazily on the first connection and dropped on Unload.
        /// </summary>
        private ConnectionPool _connectionPool;

        /// <summary>
        /// Guards the creation of the connection pool, so concurrent first calls create one.
        /// </summary>
        private readonly object _connectionPoolLock = new object();
        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// The unique identifier of the connector.
        /// </summary>
        public string Id { get; } = "Laserfiche";

        /// <summary>
        /// The name of the connector shown to the user.
        /// </summary>
        public string DisplayName { get; } = "Laserfiche";

        /// <summary>
        /// The description of the connector.
        /// </summary>
        public string Description { get; } = "Laserfiche Connector";

        /// <summary>
        /// The file name of the connector's user guide.
        /// </summary>
        public string DocumentationPath { get; } = "PriraTor_Laserfiche_User_Guide.pdf";
        #endregion

        #region PUBLIC ICONNECTOR METHODS

        /// <summary>
        /// A function to register the types to use for each action on the Connector.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="actions">The connector actions register.</param>
        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            // Each registration passes a factory that captures this connector, so every provider
            // shares this instance's connection pool.
            actions.RegsiterType<IJobImportDocument, Actions.JobImportDocumentProvider>(() => new Actions.JobImportDocumentProvider(this));
            actions.RegsiterType<IJobOutputDocument, Actions.JobOutputDocumentProvider>(() => new Actions.JobOutputDocumentProvider(this));
            actions.RegsiterType<IKfiBrowse, Actions.KfiBrowseProvider>(() => new Actions.KfiBrowseProvider(this));
            actions.RegsiterType<IUploadDocument, Actions.UploadDocumentProvider>(() => new Actions.UploadDocumentProvider(this));
        }

        /// <summary>
        /// A function for verifying the 'liveness' of the connector.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <returns>An result that indicates if the connector was successful.</returns>
        public ActionResult Heartbeat(IContext context)
        {
            return ActionResult.Success;
        }

        /// <summary>
        /// A function to define settings used by the Connector.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="connection_settings">The connection settings used by all actions for connecting.</param>
        /// <returns>A boolean to determine if the connector accepted the changed settings.</returns>
        public bool SettingDefinitions(IContext context, ISettings connection_settings)
        {
            connection_settings.AddTextSetting(SERVER, "Server", "Enter the Laserfiche server name or IP address");
            connection_settings.AddTextSetting(REPOSITORY, "Repository", "Enter the name of Repository to connect to");
            connection_settings.AddTextSetting(USERNAME, "Username", "Enter the username to login with");
            connection_settings.AddPasswordSetting(PASSWORD, "Password", "Enter the password to login with");
            // The stored value must match AUTH_METHOD_WINDOWS exactly to select Windows; any other
            // value falls back to Laserfiche authentication.
            connection_settings.AddListSetting(AUTH_METHOD, "Authentication Method", "Select the Laserfiche option to authenticate using the specified Username and Password, otherwise Windows to login using the current Windows logon", ConnectorEditModes.Editable, AUTH_METHOD_LASERFICHE, AUTH_METHODS);
            // The defaults are the usual HTTP and HTTPS ports, 80 and 443, stored as strings
            // because these are text settings.
            connection_settings.AddTextSetting(PORT, "Port", "Enter the Network Port to connect to the server with", ConnectorTextBoxValidations.Integer, string.Format("{0}", 80));
            connection_settings.AddTextSetting(SECURE_PORT, "Secure Port", "Enter the Network Port to securely connect to the server with", ConnectorTextBoxValidations.Integer, string.Format("{0}", 443));
            connection_settings.AddCheckBoxSetting(USE_SSL, "Use SSL", "Check this to use SSL when connecting to the repository", "true", "false", false);

            return true;
        }

        /// <summary>
        /// A function for creating a connection.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="connection_settings">The connection settings used by all actions for connecting.</param>
        /// <param name="client">The resulting Client instance.</param>
        /// <returns>A boolean to determine if the connector accepted the changed settings.</returns>
        public bool CreateConnection(IContext context, ISettings connection_settings, out IPooledConnection client)
        {
            // The out value stays null on failure, so callers must check the return value before
            // using client.
            client = null;

            try
            {
                var settings = ParseConnectionSettings(context, connection_settings);

                lock (_connectionPoolLock)
                {
                    if (_connectionPool == null)
                    {
                        context.LogDebugMessage(LogLevel.Minor, "Creating connection pool: MaxSize=50");
                        // Only the first call's size of 50 applies; later calls reuse the existing
                        // pool.
                        _connectionPool = new ConnectionPool(50);
                    }
                }

                client = _connectionPool.Acquire(context, settings);

                return true;
            }
            catch (Exception ex)
            {
                // Failures are logged and shown to the user, then reported as false rather than
                // thrown, so callers only need the bool.
                context.LogException(LogLevel.Error, ex, false);
                context.LogUserErrorMessage(ex.Message);
                return false;
            }
        }
        #endregion

        /// <summary>
        /// A function for loading the connector.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <returns>The result of the load or unload process.</returns>
        public ActionResult Load(IContext context)
        {
            return ActionResult.Success;
        }

        /// <summary>
        /// A function for unloading the connector.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <returns>The result of the load or unload process.</returns>
        public ActionResult Unload(IContext context)
        {
            OcrEngineManager.Shutdown(context);

            // Unload disposes the pool and clears the field, so a later CreateConnection builds a
            // fresh pool.
            _connectionPool?.Dispose();
            _connectionPool = null;

            return ActionResult.Success;
        }

        #region PRIVATE STATIC METHODS

        /// <summary>
        /// Converts an authentication method name to an AuthenticationTypes value.
        /// </summary>
        /// <param name="auth_type">The authentication method to use to connect (Laserfiche or Windows).</param>
        private static AuthenticationTypes AuthenticationTypeNameToEnum(string auth_type)
        {
            switch (auth_type)
            {
                // The match is case-sensitive, so "windows" in lower case maps to Laserfiche.
                case AUTH_METHOD_WINDOWS:
                    return AuthenticationTypes.Windows;
                default:
                    return AuthenticationTypes.Laserfiche;
            }
        }

        /// <summary>
        /// Reads the connection settings entered by the user into a ConnectionSettings instance.
        /// </summary>
        /// <param name="context">The context instance.</param>
        /// <param name="connection_settings">The connection settings used by all actions for connecting.</param>
        /// <returns>The parsed connection settings.</returns>
        private static ConnectionSettings ParseConnectionSettings(IContext context, ISettings connection_settings)
        {
            var settings = new ConnectionSettings
            {
                Server = connection_settings[SERVER].Value,
                Repository = connection_settings[REPOSITORY].Value,
                AuthenticationType = AuthenticationTypeNameToEnum(connection_settings[AUTH_METHOD].Value),
                Port = connection_settings[PORT].ValueAs<int>(null),
                SecurePort = connection_settings[SECURE_PORT].ValueAs<int>(null),
                UseSsl = connection_settings[USE_SSL].Checked
            };

            // For Windows authentication the username and password are never read, so Username
            // stays empty and SessionManager connects as the current process identity.
            if (settings.AuthenticationType == AuthenticationTypes.Laserfiche)
            {
                settings.Username = context.ReplacePlaceholders(connection_settings[USERNAME].Value);
                // Only the password resolves secure placeholders; the username resolves ordinary
                // placeholders only.
                settings.Password = context.ReplacePlaceholders(connection_settings[PASSWORD].Value, new ReplacePlaceholderOptions
                {
                    IncludeSecurePlaceholders = true
                });
            }

            return settings;
        }
        #endregion
    }
}
