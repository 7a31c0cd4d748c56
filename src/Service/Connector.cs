/*
 * Connector plugs Laserfiche into the connector SDK. It declares the connection settings the host
 * shows, and registers action providers that each receive this connector. It turns saved settings
 * into ConnectionSettings and acquires connections from one lazily created pool of up to 50.
 * CheckUserAuth tests the settings by acquiring and releasing a connection. Unload shuts down the
 * OCR engine and disposes the pool, so the next GetOrCreateConnection builds a new one.
 */
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Extensions;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using System;
using PriraTor.Connectors.Laserfiche.Service.Actions;

namespace PriraTor.Connectors.Laserfiche.Service
{
    internal class Connector : IConnector
    {
        /// <summary>
        /// Each key is used both when defining a setting in SettingDefinitions and when reading it
        /// back in ParseConnectionSettings, so one constant keeps the two sides matched.
        /// </summary>
        private const string SERVER = "Server";
        private const string REPOSITORY = "Repository";
        private const string USERNAME = "UserName";
        private const string PASSWORD = "Password";
        private const string AUTH_METHOD = "AuthMethod";
        private const string PORT = "Port";
        private const string SECURE_PORT = "SecurePort";
        private const string USE_SSL = "UseSsl";

        /// <summary>
        /// Laserfiche
        /// </summary>
        private const string AUTH_METHOD_LASERFICHE = "Laserfiche";

        /// <summary>
        /// Windows
        /// </summary>
        private const string AUTH_METHOD_WINDOWS = "Windows";

        /// <summary>
        /// The options offered in the Authentication Method list, with Laserfiche as the default
        /// chosen in SettingDefinitions.
        /// </summary>
        private static readonly string[] AUTH_METHODS =
        {
            AUTH_METHOD_LASERFICHE,
            AUTH_METHOD_WINDOWS
        };

        public string Id { get; } = "Laserfiche";

        public string DisplayName { get; } = "Laserfiche";

        public string Description { get; } = "Laserfiche Connector";

        /// <summary>
        /// Shared connection pool for the connector instance.
        /// </summary>
        private ConnectionPool _connectionPool;

        /// <summary>
        /// Guards the creation of the connection pool.
        /// </summary>
        private readonly object _connectionPoolLock = new object();

        /// <summary>
        /// Every factory passes this connector to its provider, so all providers draw connections
        /// from the same pool. ILookup has five providers registered under it.
        /// </summary>
        public void RegisterActions(IContext context, IConnectorActions actions)
        {
            actions.RegsiterType<IBrowse, DocumentAndFolderBrowseProvider>(() => new DocumentAndFolderBrowseProvider(this));
            actions.RegsiterType<IDownload, DocumentDownloadProvider>(() => new DocumentDownloadProvider(this));
            actions.RegsiterType<ILookup, LinkTypeLookupProvider>(() => new LinkTypeLookupProvider(this));
            actions.RegsiterType<ILookup, FieldSelectListLookupProvider>(() => new FieldSelectListLookupProvider(this));
            actions.RegsiterType<ILookup, TagLookupProvider>(() => new TagLookupProvider(this));
            actions.RegsiterType<ILookup, TemplateLookupProvider>(() => new TemplateLookupProvider(this));
            actions.RegsiterType<ILookup, VolumeLookupProvider>(() => new VolumeLookupProvider(this));
            actions.RegsiterType<ISearch, DocumentAndFolderSearchProvider>(() => new DocumentAndFolderSearchProvider(this));
            actions.RegsiterType<IUpload, DocumentUploadProvider>(() => new DocumentUploadProvider(this));
        }

        /// <summary>
        /// Arguments are key, label and description, followed by optional validation and default;
        /// the method always returns true.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings connection_settings)
        {
            connection_settings.AddTextSetting(SERVER, SERVER, "Enter the Laserfiche server name or IP address");
            connection_settings.AddTextSetting(REPOSITORY, REPOSITORY, "Enter the name of Repository to connect to");
            connection_settings.AddTextSetting(USERNAME, "Username", "Enter the username to login with");
            connection_settings.AddPasswordSetting(PASSWORD, PASSWORD, "Enter the password to login with");
            connection_settings.AddListSetting(AUTH_METHOD, "Authentication Method", "Authenticate using Laserfiche login or explicit Windows credentials.", AUTH_METHOD_LASERFICHE, AUTH_METHODS);
            // The interpolation yields the string "80", the default shown when the user has
            // entered nothing; the secure port defaults to "443" the same way.
            connection_settings.AddTextSetting(PORT, PORT, "Enter the Network Port to connect to the server with", TextBoxValidations.AllowOnlyNumbers, $"{80}");
            connection_settings.AddTextSetting(SECURE_PORT, "Secure Port", "Enter the Network Port to securely connect to the server with", TextBoxValidations.AllowOnlyNumbers, $"{443}");
            connection_settings.AddCheckBoxSetting(USE_SSL, "Use SSL", "Check this to use SSL when connecting to the repository", "true", "false", false);

            return true;
        }

        /// <summary>
        /// Reports healthy without contacting the server.
        /// </summary>
        public bool Heartbeat(IContext context)
        {
            return true;
        }

        /// <summary>
        /// Acquires a pooled connection, creating the pool if needed.
        /// </summary>
        internal IPooledConnection GetOrCreateConnection(ILogger logger, ISettings connection_settings)
        {
            // Settings are parsed on every call and before taking the lock, so a bad setting
            // throws before any pool is created.
            var settings = ParseConnectionSettings(connection_settings);
            // The lock makes concurrent first callers create only one pool between them.
            lock (_connectionPoolLock)
            {
                if (_connectionPool == null)
                {
                    // The logged size is written separately from the constructor argument below,
                    // so both must change together.
                    logger.LogDebugMessage((LogLevel)LogLevels.Debug, $"Creating connection pool: MaxSize=50");
                    _connectionPool = new ConnectionPool(50);
                }
            }
            // Acquire runs outside the lock, which therefore covers only pool creation.
            return _connectionPool.Acquire(logger, settings);
        }

        private static ConnectionSettings ParseConnectionSettings(ISettings connection_settings)
        {
            var settings = new ConnectionSettings
            {
                Server = connection_settings[SERVER].Value,
                Repository = connection_settings[REPOSITORY].Value,
                AuthenticationType = AuthenticationTypeNameToEnum(connection_settings[AUTH_METHOD].Value),
                Port = connection_settings[PORT].ValueAs<int>(),
                SecurePort = connection_settings[SECURE_PORT].ValueAs<int>(),
                UseSsl = connection_settings[USE_SSL].Checked
            };
            // Username and password are read for both methods: Laserfiche login uses them, and
            // Windows authentication signs in with them as explicit Windows credentials.
            settings.Username = connection_settings[USERNAME].Value;
            settings.Password = connection_settings[PASSWORD].Value;
            return settings;
        }

        private static AuthenticationTypes AuthenticationTypeNameToEnum(string auth_type)
        {
            switch (auth_type)
            {
                // String switches compare ordinally and case-sensitively, so "windows" in lower
                // case falls through to Laserfiche.
                case AUTH_METHOD_WINDOWS:
                    return AuthenticationTypes.Windows;
                default:
                    return AuthenticationTypes.Laserfiche;
            }
        }

        public bool InteractiveAuthorisationParameters(IContext context, ISettings connection_settings, InteractiveAuthorisationParameters authorisation_parameters)
        {
            // None means no interactive sign-in step: credentials come only from the saved
            // settings.
            authorisation_parameters.Type = InteractiveAuthorisationTypes.None;
            return true;
        }

        public ActionResult CheckUserAuth(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation)
        {
            try
            {
                // The pooled connection is handed straight back; this call only proves that
                // connect and login succeed with these settings.
                GetOrCreateConnection(context, connection_settings).Dispose();
                // Success here means the pool produced a logged-in connection for these settings.
                return new ActionResult(StatusCodes.Successful);
            }
            catch (AuthenticationException ex)
            {
                // The AuthenticationException catch must stay above the general one; its message
                // goes back to the caller with AuthenticationFailed.
                context.LogException((LogLevel)LogLevels.Error, ex, false);
                return new ActionResult(StatusCodes.AuthenticationFailed, ex.Message);
            }
            catch (Exception ex)
            {
                // Every other failure, whatever its cause, is reported as InternalServerError
                // carrying the exception message.
                context.LogException((LogLevel)LogLevels.Error, ex, false);
                return new ActionResult(StatusCodes.InternalServerError, ex.Message);
            }
        }

        public bool Load(IContext context)
        {
            return true;
        }

        public bool Unload(IContext context)
        {
            // The OCR engine is shut down before the pool is disposed.
            OcrEngineManager.Shutdown(context);
            _connectionPool?.Dispose();
            // Clearing the field makes a later GetOrCreateConnection create a fresh pool instead
            // of using the disposed one.
            _connectionPool = null;
            return true;
        }
    }
}
