namespace PriraTor.Connectors.Laserfiche.Library
{
    /// <summary>
    /// The settings of a connection to a Laserfiche repository. Two instances with the same values
    /// are equal, so a pooled client made for one can serve the other.
    /// </summary>
    internal class ConnectionSettings
    {
        /// <summary>
        /// The Laserfiche server name or address.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// The repository name.
        /// </summary>
        public string Repository { get; set; }

        /// <summary>
        /// The user name; empty for Windows authentication as the current account.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// The password.
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// The type of authentication.
        /// </summary>
        public AuthenticationTypes AuthenticationType { get; set; }

        /// <summary>
        /// The network port.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// The secure network port.
        /// </summary>
        public int SecurePort { get; set; }

        /// <summary>
        /// Whether SSL is used for the connection.
        /// </summary>
        public bool UseSsl { get; set; }

        public override bool Equals(object obj)
        {
            return obj is ConnectionSettings other
                && Server == other.Server
                && Repository == other.Repository
                && Username == other.Username
                && Password == other.Password
                && AuthenticationType == other.AuthenticationType
                && Port == other.Port
                && SecurePort == other.SecurePort
                && UseSsl == other.UseSsl;
        }

        public override int GetHashCode()
        {
            return (Server + "\\" + Repository + "\\" + Username).GetHashCode();
        }
    }
}
