/*
 * Opens a connected Laserfiche client from parsed connection settings and returns it to the
 * caller, who then owns it and must dispose it. The public entry wraps the core routine and
 * translates one kind of load failure into a RuntimeNotFoundException. The core routine chooses a
 * login path by authentication type. For Windows logins it may impersonate a named account around
 * the connect call. It disposes the client whenever a step throws.
 */
using System;
using System.IO;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// A class for managing sessions with Laserfiche repositories.
    /// </summary>
    internal static class SessionManager
    {
        #region PUBLIC STATIC METHODS

        /// <summary>
        /// Creates a session with a Laserfiche repository defined in connection settings.
        /// Please remember to dispose of the session instance properly.
        /// </summary>
        /// <param name="logger">A logger instance.</param>
        /// <param name="connection_settings">Settings for the connection.</param>
        /// <returns>A Laserfiche session instance.</returns>
        public static ILaserficheClient CreateSession(ILogger logger, ConnectionSettings connection_settings)
        {
            // Only a FileNotFoundException whose file name starts with "Laserfiche." (ignoring
            // case) is translated. Every other exception, including AuthenticationException from a
            // failed login, reaches the caller unchanged.
            try
            {
                return CreateSessionCore(logger, connection_settings);
            }
            catch (FileNotFoundException ex) when (ex.FileName.StartsWith("Laserfiche.", StringComparison.CurrentCultureIgnoreCase))
            {
                logger.LogException(LogLevel.Error, ex, true);
                throw new RuntimeNotFoundException("Laserfiche SDK Runtime is not installed.");
            }
        }
        #endregion

        #region PRIVATE STATIC METHODS

        /// <summary>
        /// Creates a session with a Laserfiche repository defined in connection settings.
        /// Please remember to dispose of the session instance properly.
        /// </summary>
        /// <param name="logger">The logger instance.</param>
        /// <param name="connection_settings">Settings for the connection.</param>
        /// <returns>A Laserfiche session instance.</returns>
        private static ILaserficheClient CreateSessionCore(ILogger logger, ConnectionSettings connection_settings)
        {
            logger.LogDebugMessage(LogLevel.Minor, "Initialising LaserficheClient");

            ILaserficheClient session = new LaserficheClient
            {
                Logger = logger
            };

            try
            {
                switch (connection_settings.AuthenticationType)
                {
                    case AuthenticationTypes.Laserfiche:
                        string error_message = null;
                        // Connect reports failure through its return value and message instead of
                        // throwing, so a false result is turned into an AuthenticationException
                        // carrying that message.
                        if (!session.Connect(connection_settings, out error_message))
                        {
                            session.Dispose();
                            throw new AuthenticationException(error_message);
                        }
                        break;
                    case AuthenticationTypes.Windows:
                        IDisposable impersonation_context = null;
                        try
                        {
                            // An empty username skips impersonation, and Connect runs under the
                            // current process identity.
                            if (!string.IsNullOrEmpty(connection_settings.Username))
                            {
                                var username_parts = connection_settings.Username.Split(new[] { '\\' });
                                var username = username_parts.Length > 1 ? username_parts[1] : username_parts[0];
                                var domain = username_parts.Length > 1 ? username_parts[0] : "";
                                impersonation_context = WindowsAuthentication.ImpersonateUser(logger, username, domain, connection_settings.Password);
                            }

                            if (!session.Connect(connection_settings, out error_message))
                            {
                                session.Dispose();
                                throw new AuthenticationException(error_message);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure from impersonation or Connect is logged and rethrown as
                            // a new AuthenticationException holding only the original message.
                            logger.LogException(LogLevel.Error, ex, true);
                            throw new AuthenticationException(ex.Message);
                        }
                        finally
                        {
                            // The impersonation lasts only for the Connect call and is released
                            // whether it succeeded or failed.
                            if (impersonation_context != null)
                            {
                                logger.LogDebugMessage(LogLevel.Minor, "Releasing user impersonation context");
                                impersonation_context.Dispose();
                            }
                        }
                        break;
                }
            }
            catch
            {
                // Disposes the client for a failure from either branch. The bare throw keeps the
                // original exception and its stack trace.
                session?.Dispose();
                throw;
            }

            logger.LogDebugMessage(LogLevel.Minor, "Connected to Laserfiche server");

            return session;
        }
        #endregion
    }
}
