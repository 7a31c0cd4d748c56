/*
 * Exports one repository entry, named by node_id, to the system temp folder through the
 * connector's connection. It then reads the exported file into memory, and the temp file deletes
 * itself when its stream closes. The caller receives an in-memory stream with a file name and
 * length, or a status result carrying the failure message.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Download;
using PriraTor.Connectors.Sdk.Service.Authorisation;

namespace PriraTor.Connectors.Laserfiche.Service.Actions
{
    [ActionDescriptor("Document", "Download Document", Description = "Download a document.")]
    class DocumentDownloadProvider : IDownload
    {
        private readonly Connector _connector;

        public DocumentDownloadProvider(Connector connector)
        {
            _connector = connector;
        }

        #region IActionProvider Members

        public bool SettingDefinitions(IContext context, ISettings download_settings)
        {
            return true;
        }

        public async Task<GetContentStreamResult> GetContentStreamAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings download_settings, string node_id, CancellationToken cancellation_token)
        {
            try
            {
                // Null or empty ids fail before any connection is requested, and are logged as
                // errors as well as returned as FAIL.
                if (string.IsNullOrEmpty(node_id))
                {
                    context.LogDebugMessage(LogLevel.Error, "Invalid entry path specified");

                    return new GetContentStreamResult(StatusCodes.FAIL, "Invalid entry path specified");
                }

                // Download document to the temporary folder
                using (var connection = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    string download_path;
                    EntryInfo entry;

                    // On success ExportFile reports the written file path and the entry's metadata
                    // through the out parameters; a false result becomes FAIL naming the id.
                    if (!connection.Instance.ExportFile(node_id, Path.GetTempPath(), out download_path, out entry))
                    {
                        return new GetContentStreamResult(StatusCodes.FAIL, $"Unable to download file '{node_id}'");
                    }
                    else
                    {
                        // Content is copied into memory because the temp file is deleted when the
                        // stream below closes, which happens before the caller reads the result.
                        var memory_stream = new MemoryStream();

                        try
                        {
                            // DeleteOnClose removes the exported temp file when this using block
                            // ends, on success or on exception.
                            using (var filestream = new FileStream(download_path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.DeleteOnClose))
                            {
                                filestream.CopyTo(memory_stream);
                                // Rewind so the caller reads from the first byte, not from the end
                                // position CopyTo left.
                                memory_stream.Position = 0;

                                // The name joins the entry title and the exported file's
                                // extension, e.g. title "Invoice" and a path ending ".pdf" give
                                // "Invoice.pdf"; the stream is handed over open.
                                return new GetContentStreamResult(StatusCodes.CONTINUE, "")
                                {
                                    FileName = entry.Title + Path.GetExtension(download_path),
                                    ContentStream = memory_stream,
                                    ContentLength = memory_stream.Length
                                };
                            }
                        }
                        catch
                        {
                            // Releases the memory stream before rethrowing; the outer handlers
                            // then turn the exception into a status result.
                            memory_stream.Dispose();
                            throw;
                        }
                    }
                }
            }
            catch (RuntimeNotFoundException rex)
            {
                return new GetContentStreamResult(StatusCodes.FAIL, rex.Message);
            }
            catch (AuthenticationException aex)
            {
                // Authentication failures alone map to UNAUTHORIZED; all other exceptions become
                // FAIL with their message.
                return new GetContentStreamResult(StatusCodes.UNAUTHORIZED, aex.Message);
            }
            catch (Exception ex)
            {
                return new GetContentStreamResult(StatusCodes.FAIL, ex.Message);
            }
        }
        #endregion
    }
}
