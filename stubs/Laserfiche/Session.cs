// Stand-in for the Laserfiche SDK and server: sessions, log-in and the server registration.
// Only this machine is served; IsSecure and the ports change nothing.
using System;
using System.Linq;
using System.Net;
using static Laserfiche.RepositoryAccess.LaserficheRepositoryException;

namespace Laserfiche.RepositoryAccess
{
    #region Errors and identities

    /// <summary>Thrown for every error the repository reports.</summary>
    public class LaserficheRepositoryException : Exception
    {
        /// <summary>Creates the exception.</summary>
        public LaserficheRepositoryException(string message, Exception inner_exception = null) : base(message, inner_exception) { }

        internal static LaserficheRepositoryException Fail(string message, Exception inner_exception = null) => new LaserficheRepositoryException(message, inner_exception);
    }

    /// <summary>An account; identities are equal when their names match, ignoring case.</summary>
    public sealed class AccountIdentity
    {
        internal AccountIdentity(string value) { Value = value; }

        /// <summary>The account name.</summary>
        public string Value { get; }

        /// <summary>True when obj is an identity of the same account.</summary>
        public override bool Equals(object obj) => obj is AccountIdentity other && RepositoryData.Same(Value, other.Value);

        /// <summary>A hash code that ignores case.</summary>
        public override int GetHashCode() => StringComparer.OrdinalIgnoreCase.GetHashCode(Value);

        /// <summary>The account name.</summary>
        public override string ToString() => Value;

        /// <summary>Compares two identities (null equals only null).</summary>
        public static bool operator ==(AccountIdentity a, AccountIdentity b) => ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);

        /// <summary>The opposite of ==.</summary>
        public static bool operator !=(AccountIdentity a, AccountIdentity b) => !(a == b);
    }

    #endregion

    #region Session

    /// <summary>A repository on a server; a server other than this machine throws as unreachable.</summary>
    public sealed class RepositoryRegistration
    {
        /// <summary>Registers a repository.</summary>
        public RepositoryRegistration(string server, string repository, int port, int secure_port)
        {
            var name = (server ?? "").Trim().TrimStart('[').TrimEnd(']');
            var local_names = new[] { "localhost", Environment.MachineName, Dns.GetHostName() };
            var local = IPAddress.TryParse(name, out var address) ? IPAddress.IsLoopback(address) : local_names.Any(n => RepositoryData.Same(n, name));
            if (!local) throw Fail($"Could not connect to server '{server}': the server is unreachable.");
            Repository = repository;
        }

        internal string Repository { get; }
    }

    /// <summary>A connection to one repository.</summary>
    public sealed class Session
    {
        private RepositoryStore store;

        /// <summary>The name the application reports.</summary>
        public string ApplicationName { get; set; }

        /// <summary>Whether the session may share a license.</summary>
        public bool CanShareLicense { get; set; }

        /// <summary>Whether to use the secure port.</summary>
        public bool IsSecure { get; set; }

        /// <summary>The server's version.</summary>
        public string ServerVersion => "10.4.0.0";

        /// <summary>True from a successful LogIn until Close.</summary>
        public bool IsConnected { get; private set; }

        /// <summary>The logged-in account.</summary>
        public AccountIdentity UserIdentity { get; private set; }

        /// <summary>Logs in with Windows authentication as the current account, which the repository must list.</summary>
        public void LogIn(RepositoryRegistration registration)
        {
            var account = Environment.UserName;
            LogIn(registration, d => d.WindowsAccounts.Any(a => RepositoryData.Same(a.Substring(a.LastIndexOf('\\') + 1), account)) ? account
                : throw Fail($"The Windows account '{account}' is not allowed to log in to repository '{registration.Repository}'."));
        }

        /// <summary>Logs in as a repository user.</summary>
        public void LogIn(string user_name, string password, RepositoryRegistration registration)
        {
            LogIn(registration, d => d.Users.FirstOrDefault(u => RepositoryData.Same(u.Name, user_name) && u.Password == (password ?? ""))?.Name
                ?? throw Fail("Invalid user name or password."));
        }

        /// <summary>Ends the session; closing twice does nothing.</summary>
        public void Close() { IsConnected = false; }

        internal RepositoryStore Store => IsConnected ? store : throw Fail("The session is not logged in.");

        private void LogIn(RepositoryRegistration registration, Func<RepositoryData, string> authenticate)
        {
            if (IsConnected) throw Fail("The session is already logged in.");
            var opened = RepositoryStore.Open(registration.Repository);
            UserIdentity = new AccountIdentity(opened.Read(authenticate));
            store = opened;
            IsConnected = true;
        }
    }

    #endregion
}
