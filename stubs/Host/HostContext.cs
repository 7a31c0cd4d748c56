// Example host: the context a host hands to a connector's actions (both the client and the service side).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PriraTor.Connectors.Sdk;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Host
{
    /// <summary>
    /// Logs to a writer (standard error by default), prints user errors, replaces placeholders and
    /// lends the host's form and document tools.
    /// </summary>
    public class HostContext : IContext, Sdk.Service.IContext
    {
        public TextWriter Log { get; set; } = Console.Error;

        public TextWriter Output { get; set; } = Console.Out;

        /// <summary>
        /// The user error messages shown so far.
        /// </summary>
        public List<string> UserErrors { get; } = new List<string>();

        public Dictionary<string, string> Placeholders { get; } = new Dictionary<string, string>();

        public Dictionary<string, string> SecurePlaceholders { get; } = new Dictionary<string, string>();

        public IFormTools FormTools { get; set; } = new FormTools();

        public IWin32Window OwnerWindow { get; set; }

        public IDocumentReferenceCollection PreviousDocumentReferences { get; } = new DocumentReferenceCollection();

        public IDocumentToolsBase DocumentTools { get; set; } = new DocumentTools();

        public void LogDebugMessage(LogLevel level, string message)
        {
            Log.WriteLine($"[{level}] {message}");
        }

        public void LogException(LogLevel level, Exception exception, bool include_stack_trace = true)
        {
            Log.WriteLine($"[{level}] {(include_stack_trace ? exception.ToString() : exception.GetType().Name + ": " + exception.Message)}");
        }

        public void LogUserErrorMessage(string message)
        {
            UserErrors.Add(message);
            Output.WriteLine("error: " + message);
        }

        /// <summary>
        /// Replaces {NAME} with the placeholder's value; secure placeholders only when the options say so.
        /// </summary>
        public string ReplacePlaceholders(string value, ReplacePlaceholderOptions options = null)
        {
            if (value == null)
                return null;
            return Regex.Replace(value, @"\{([^{}]+)\}", match =>
            {
                var name = match.Groups[1].Value;
                if (Placeholders.TryGetValue(name, out var replacement))
                    return replacement;
                if (options?.IncludeSecurePlaceholders == true && SecurePlaceholders.TryGetValue(name, out replacement))
                    return replacement;
                return match.Value;
            });
        }
    }
}
