/*
 * Checks signing in through the service connector by calling its CheckUserAuth directly with the
 * joined connection settings. It also checks the reuse rules of the connection pool and of the OCR
 * engine manager by acquiring and disposing their handles. Each test makes its own repository
 * copy, and the Windows test edits the copied file's account entry before first use.
 */
using System;
using System.Linq;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using Xunit;

namespace PriraTor.Connectors.Laserfiche.Tests
{
    /// <summary>
    /// Signing in through the service connector, and the rules of the connection pool and the OCR engines.
    /// </summary>
    public class ConnectionTests
    {
        /// <summary>
        /// The extra connection values follow the defaults admin/admin123, so a value such as
        /// "Password=wrong" is expected to take the default's place.
        /// </summary>
        private static ActionResult CheckUserAuth(TestRepository repository, params string[] connection_values)
        {
            var connector = repository.Join(typeof(Service.Connector), connection_values);
            return connector.Service.CheckUserAuth(repository.Context, connector.ConnectionSettings, new ClientAuthorisation());
        }

        [Fact]
        public void CheckUserAuth_WithAdminsPassword_SucceedsAndHandsItsConnectionBack()
        {
            using (var repository = new TestRepository())
            {
                Assert.Equal(StatusCodes.Successful, CheckUserAuth(repository).Status);

                // The log is swapped in only after the first sign-in, so it holds the second
                // call's messages alone; the reuse message shows that the first call returned its
                // connection to the pool.
                var log = new System.IO.StringWriter();
                repository.Context.Log = log;
                repository.Connector.Service.CheckUserAuth(repository.Context, repository.Connector.ConnectionSettings, new ClientAuthorisation());
                Assert.Contains("Reusing pooled Laserfiche connection", log.ToString());
            }
        }

        [Fact]
        public void CheckUserAuth_WithWrongPassword_FailsWithServersMessage()
        {
            using (var repository = new TestRepository())
            {
                var result = CheckUserAuth(repository, "Password=wrong");

                Assert.Equal(StatusCodes.AuthenticationFailed, result.Status);
                Assert.StartsWith("Login to Laserfiche failed.", result.Message);
                Assert.Contains("user name or password", result.Message);
            }
        }

        [Fact]
        public void CheckUserAuth_WithWindowsAuthentication_SignsInAsTheListedAccountOrTheGivenCredentials()
        {
            // One copy lists the current Windows user as the account, and the other lists none.
            using (var listed = new TestRepository(xml => xml.Replace("<WindowsAccount>root</WindowsAccount>", $"<WindowsAccount>{Environment.UserName}</WindowsAccount>")))
            using (var unlisted = new TestRepository(xml => xml.Replace("<WindowsAccount>root</WindowsAccount>", "")))
            {
                // Empty UserName and Password sign in as the current Windows user, which works
                // only where the copy lists that user. Given credentials are checked instead, so
                // admin with a wrong password fails even where the user is listed.
                Assert.Equal(StatusCodes.Successful, CheckUserAuth(listed, "AuthMethod=Windows", "UserName=", "Password=").Status);
                Assert.Equal(StatusCodes.AuthenticationFailed, CheckUserAuth(unlisted, "AuthMethod=Windows", "UserName=", "Password=").Status);
                Assert.Equal(StatusCodes.AuthenticationFailed, CheckUserAuth(listed, "AuthMethod=Windows", "UserName=admin", "Password=wrong").Status);
            }
        }

        [Fact]
        public void ConnectionPool_ReusesAHandedBackClientForEqualSettingsOnly()
        {
            using (var repository = new TestRepository())
            using (var pool = new ConnectionPool(5))
            {
                Func<string, string, ConnectionSettings> settings = (user, password) => new ConnectionSettings { Server = "localhost", Repository = repository.Name, Username = user, Password = password, Port = 80, SecurePort = 443 };

                // Both handles are still held, so the second acquire cannot reuse the first one's
                // client.
                var first = pool.Acquire(repository.Context, settings("admin", "admin123"));
                var held = pool.Acquire(repository.Context, settings("admin", "admin123"));
                Assert.NotSame(first.Instance, held.Instance);
                first.Dispose();

                // Disposing a handle returns its client to the pool. An acquire with equal
                // settings gets that same client back, while other credentials get a different
                // client.
                var again = pool.Acquire(repository.Context, settings("admin", "admin123"));
                Assert.Same(first.Instance, again.Instance);
                again.Dispose();

                var other = pool.Acquire(repository.Context, settings("clerk", "clerk123"));
                Assert.NotSame(first.Instance, other.Instance);

                // Disposing the pool disposes every client it made, both the one still held and
                // the one back in the pool; the using block then disposes the pool a second time.
                pool.Dispose();
                Assert.True(held.Instance.IsDisposed);
                Assert.True(first.Instance.IsDisposed);
            }
        }

        [Fact]
        public void OcrPerformance_MapsEveryNameTheUploadSettingsOffer()
        {
            using (var repository = new TestRepository())
            {
                repository.Join(typeof(Service.Connector));
                // Default maps to no enum value. Each other name, in the offered order, maps to
                // the enum's values in the order Enum.GetValues gives them.
                var setting = repository.SettingsOf(repository.Connector.Actions.Create<IUpload>()).Find("OCR Performance");

                Assert.Equal("Default", setting.Value);
                Assert.Equal(new[] { "Default", "Accuracy", "Balanced", "Speed" }, setting.ListValues);
                Assert.Null(OcrOptions.PerformanceNameToEnum("Default"));
                Assert.Equal(Enum.GetValues(typeof(OcrPerformance)).Cast<OcrPerformance?>(), setting.ListValues.Skip(1).Select(OcrOptions.PerformanceNameToEnum));
            }
        }

        [Fact]
        public void OcrEngineManager_ReusesAnEngineButNeverATerminatedOne()
        {
            // The manager is static, so its engine outlives a single test; tests in this assembly
            // run one at a time, which keeps this sequence undisturbed.
            var logger = new Host.HostContext { Log = System.IO.TextWriter.Null };

            var first = OcrEngineManager.Acquire(logger);
            var engine = first.Instance;
            first.Dispose();
            var second = OcrEngineManager.Acquire(logger);
            Assert.Same(engine, second.Instance);
            // Terminate before Dispose marks the engine unusable, so the next acquire has to start
            // a new one.
            second.Terminate();
            second.Dispose();

            using (var third = OcrEngineManager.Acquire(logger))
                Assert.NotSame(engine, third.Instance);
        }
    }
}
