/*
 * Wraps one Laserfiche repository session and exposes it to the connector. It logs in, browses and
 * searches entries, and reads template, tag, volume and link-type definitions. It also checks
 * template field values and creates or changes documents by importing local files, with OCR when
 * asked. Connect stores the session in _session and Disconnect clears it; almost every other
 * method passes that session to the repository API, so a successful Connect must come first. Every
 * document-writing method goes through UploadFileToDocument, and CreateDocument reads the
 * ValidatedValues that ValidateFieldValues fills in. The public bool methods catch and log
 * exceptions and return false, and the other methods let exceptions reach the caller.
 */
using Laserfiche.DocumentServices;
using Laserfiche.RepositoryAccess;
using PriraTor.Connectors.Laserfiche.Library.Extensions;
using PriraTor.Connectors.Laserfiche.Library.Search;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace PriraTor.Connectors.Laserfiche.Library
{
	/// <summary>
	/// Holds at most one open session at a time. Results are copied into the connector's own
	/// EntryInfo, TagInfo and TemplateFieldInfo types before the library objects they came from are
	/// disposed, so callers never hold repository objects.
	/// </summary>
	internal class LaserficheClient : ILaserficheClient, IDisposable
	{
		/// <summary>
		/// Thrown by ValidateFieldValues when a required field is given no values at all or a null
		/// or empty value.
		/// </summary>
		private const string REQUIRED_FIELD_ERROR = "One or more required fields in the selected template have not been filled in. These fields must have data entered in them before the fields can be updated. \nOne or more template field values supplied are invalid.";

		/// <summary>
		/// Null while disconnected; set only at the end of a login that succeeded, and set back to
		/// null by Disconnect.
		/// </summary>
		private Session _session;
		/// <summary>
		/// Set once by Dispose(bool) and read only through IsDisposed; no other method here checks
		/// it.
		/// </summary>
		private bool _isDisposed;

		#region Public Properties

		public ILogger Logger { get; set; }

		/// <summary>
		/// This and the next four properties keep the settings of the current login; they are
		/// written only after LogIn returns and are cleared by Disconnect.
		/// </summary>
		public string ServerName { get; private set; }

		public string DatabaseName { get; private set; }

		public string UserName { get; private set; }

		public string Password { get; private set; }

		public bool UseSsl { get; private set; }

		/// <summary>
		/// A null session reads as false. Any exception raised while checking is logged and also
		/// reported as false, so this getter never throws unless Logger itself is null.
		/// </summary>
		public bool IsConnected
		{
			get
			{
				try
				{
					Logger.LogDebugMessage(LogLevel.Verbose, "Checking connection is alive");
					return _session?.IsConnected ?? false;
				}
				catch (Exception e)
				{
					Logger.LogException(LogLevel.Error, e, true);
					return false;
				}
			}
		}

		public bool IsDisposed
		{
			get { return _isDisposed; }
		}

		#endregion

		#region Connection Functions

		/// <summary>
		///   Connect to a Laserfiche repository using the supplied connection parameters
		/// </summary>
		public bool Connect(ConnectionSettings connection_settings, out string error_message)
		{
			error_message = "";

			// The outer try catches failures outside the login block and labels them "Connect
			// failed."; the inner try labels failures of session setup and login as "Login to
			// Laserfiche failed.".
			try
			{
				//Make sure we are disconnected from any previous sessions
				Disconnect();

				try
				{
					Session session = new Session();
					session.CanShareLicense = true;
					session.ApplicationName = "PriraTor";
					session.IsSecure = connection_settings.UseSsl;

					Logger.LogDebugMessage(LogLevel.Information, $"Connecting to server '{connection_settings.Server}'");

					RepositoryRegistration repository = new RepositoryRegistration(connection_settings.Server, connection_settings.Repository, connection_settings.Port, connection_settings.SecurePort);

					// A null or empty user name selects the LogIn overload that takes no
					// credentials, which the log line records as Windows authentication.
					if (string.IsNullOrEmpty(connection_settings.Username))
					{
						Logger.LogDebugMessage(LogLevel.Information, $"Logging in to repository '{connection_settings.Repository}' using windows authentication");

						session.LogIn(repository);
					}
					else
					{
						Logger.LogDebugMessage(LogLevel.Information, $"Logging in to repository '{connection_settings.Repository}' as user '{connection_settings.Username}'");

						session.LogIn(connection_settings.Username, connection_settings.Password, repository);
					}

					// Written only after LogIn succeeds, so a failed login leaves these properties
					// as the earlier Disconnect call left them: null, and false for UseSsl.
					ServerName = connection_settings.Server;
					DatabaseName = connection_settings.Repository;
					UserName = connection_settings.Username;
					Password = connection_settings.Password;
					UseSsl = connection_settings.UseSsl;

					Logger.LogDebugMessage(LogLevel.Information, $"Login successful. ServerVersion = {session.ServerVersion}");

					// The session is stored last, so _session never points at a session whose
					// login threw.
					_session = session;
					return true;
				}
				catch (Exception e)
				{
					Logger.LogException(LogLevel.Error, e, false);

					error_message = ClientUtils.FormatException("Login to Laserfiche failed.", e);
					return false;
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);

				error_message = ClientUtils.FormatException("Connect failed.", e);
				return false;
			}
		}

		/// <summary>
		/// Returns the item list of one List field of a template. Any other field type raises an
		/// exception, and errors from the template or field lookup reach the caller unchanged.
		/// </summary>
		public IEnumerable<string> GetFieldListValues(string template_name, string field_name)
		{
			Logger.LogDebugMessage(LogLevel.Information, $"Getting template by name: {template_name}");

			TemplateInfo template_info = Template.GetInfo(template_name, _session);

			Logger.LogDebugMessage(LogLevel.Information, $"Getting field by name: {field_name}");

			FieldInfo field_info = template_info[field_name];

			if (field_info.FieldType != FieldType.List)
			{
				throw new Exception("Invalid template field specified, field type must be List");
			}

			Logger.LogDebugMessage(LogLevel.Information, "Getting list values");

			// ToList builds the list now, so callers do not enumerate the library's list later.
			return field_info.GetItemList().ToList();
		}

		#endregion

		#region Document/Folder Functions

		/// <summary>
		/// Exports a document found by path into export_folder and also returns its metadata. On
		/// failure it logs and returns false. document_info_out is then null, but export_file_path
		/// may already hold the generated temporary path if the export itself threw.
		/// </summary>
		public bool ExportFile(string document_path, string export_folder, out string export_file_path, out EntryInfo document_info_out)
		{
			export_file_path = "";
			document_info_out = null;

			try
			{
				Logger.LogDebugMessage(LogLevel.Information, $"Getting Laserfiche document: {document_path}");

				using (var document_info = Document.GetDocumentInfo(document_path, _session))
				{
					ExportFile(document_info, export_folder, out export_file_path);

					// Mapped inside the using block, because document_info is disposed when the
					// block ends.
					document_info_out = GetEntryInfo(document_info);

					return true;
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);

				return false;
			}
		}

		/// <summary>
		/// Electronic documents are written out with the extension of their stored local name.
		/// Imaged documents are written as one TIFF holding pages 1 to PageCount; for example,
		/// PageCount 4 exports PageRange(1, 4). The path is chosen by
		/// ClientUtils.GenerateTempFilePath and returned through the out parameter.
		/// </summary>
		private void ExportFile(DocumentInfo document_info, string export_folder, out string export_file_path)
		{
			if (document_info.IsElectronicDocument)
			{
				Logger.LogDebugMessage(LogLevel.Information, "Exporting document electronic file");

				var extension = Path.GetExtension(document_info.GetLocalName());
				export_file_path = ClientUtils.GenerateTempFilePath(export_folder, extension);

				DocumentExporter exporter = new DocumentExporter();
				exporter.ExportElecDoc(document_info, export_file_path);
			}
			else
			{
				Logger.LogDebugMessage(LogLevel.Information, $"Exporting document pages as multi-page tiff");

				export_file_path = ClientUtils.GenerateTempFilePath(export_folder, "tif");

				PageSet pages = new PageSet(new PageRange(1, document_info.PageCount));
				DocumentExporter exporter = new DocumentExporter();
				exporter.ExportPages(document_info, pages, export_file_path);
			}
		}

		/// <summary>
		/// Makes sure the path has exactly one leading backslash, because TrimStart strips every
		/// leading backslash before one is added back. "Docs\A" and "\\\Docs\A" both become
		/// "\Docs\A", and null becomes "\".
		/// </summary>
		private static string NormalizePath(string entry_path) { return "\\" + (entry_path ?? "").TrimStart('\\'); }

		/// <summary>
		/// Copies a library entry into the connector's EntryInfo. MimeType is filled only for
		/// documents and stays "" for the other types. An entry type not named in the switch leaves
		/// EntryType at its default value instead of throwing, unlike ConvertToEntryType.
		/// </summary>
		private static EntryInfo GetEntryInfo(global::Laserfiche.RepositoryAccess.EntryInfo entry)
		{
			var entry_info = new EntryInfo
			{
				ID = entry.Id,
				Title = entry.Name,
				IsLocked = entry.IsLocked,
				FullPath = entry.Path,
				MimeType = "",
			};

			switch (entry.EntryType)
			{
				case EntryType.Document:
					entry_info.EntryType = EntryTypes.Document;
					// The cast relies on every Document entry being a DocumentInfo instance.
					entry_info.MimeType = ((DocumentInfo)entry).MimeType;
					break;
				case EntryType.Shortcut:
					entry_info.EntryType = EntryTypes.Shortcut;
					break;
				case EntryType.Folder:
					entry_info.EntryType = EntryTypes.Folder;
					break;
				case EntryType.Series:
					entry_info.EntryType = EntryTypes.Series;
					break;
			}

			return entry_info;
		}

		/// <summary>
		/// An empty or null root name is replaced by "Root Folder". FullPath and MimeType are not
		/// set here.
		/// </summary>
		public EntryInfo GetRootFolder()
		{
			Logger.LogDebugMessage(LogLevel.Information, "Getting root folder");

			using (FolderInfo root_folder = Folder.GetRootFolder(_session))
			{
				return new EntryInfo
				{
					ID = root_folder.Id,
					Title = !string.IsNullOrEmpty(root_folder.Name) ? root_folder.Name : "Root Folder",
					EntryType = EntryTypes.Folder
				};
			}
		}

		/// <summary>
		/// Resolves a path after NormalizePath. A call with one argument always binds here rather
		/// than to the overload below, because C# prefers the overload that needs no optional
		/// parameter filled in.
		/// </summary>
		public EntryInfo GetEntryByPath(string entry_path)
		{
			entry_path = NormalizePath(entry_path);

			Logger.LogDebugMessage(LogLevel.Information, $"Getting entry by path '{entry_path}'");

			using (global::Laserfiche.RepositoryAccess.EntryInfo entry = Entry.GetEntryInfo(entry_path, _session))
			{
				return GetEntryInfo(entry);
			}
		}

		/// <summary>
		/// With create_missing_folders it walks the path one folder at a time from the root and
		/// creates each folder that cannot be opened. Without it, it resolves the path through the
		/// overload above.
		/// </summary>
		public EntryInfo GetEntryByPath(string entry_path, bool create_missing_folders = false)
		{
			if (create_missing_folders)
			{
				// Empty segments are dropped, so "\A\\B\" gives ["A", "B"]; an empty path gives no
				// segments and the root folder is returned.
				string[] folders = entry_path.Split(new[] { "\\" }, StringSplitOptions.RemoveEmptyEntries);
				FolderInfo parent_folder = Folder.GetRootFolder(_session);
				global::Laserfiche.RepositoryAccess.EntryInfo entry_info = null;

				try
				{
					foreach (string folder in folders)
					{
						try
						{
							// Any failure to open the folder is treated as "missing", not only a
							// not-found error.
							entry_info = Folder.GetFolderInfo(parent_folder, folder, _session);
						}
						catch
						{
							// auto_rename is false, so a name clash fails instead of creating a
							// renamed sibling; the message from CreateFolder is rethrown.
							if (!CreateFolder(parent_folder.Id, folder, false, out var id, out var msg))
							{
								throw new Exception(msg);
							}

							Logger.LogDebugMessage(LogLevel.Information, $"Getting new folder by id: {id}");

							entry_info = Entry.GetEntryInfo(id, _session);
						}

						// Moves down one level and disposes the folder just left. After this swap
						// parent_folder and entry_info are the same object.
						if (!ReferenceEquals(parent_folder, entry_info))
						{
							parent_folder?.Dispose();
							parent_folder = entry_info as FolderInfo;
						}
					}

					// Mapped before the finally block disposes the folder.
					return GetEntryInfo(parent_folder);
				}
				finally
				{
					// entry_info is disposed only when it is a different object from
					// parent_folder, so the same object is not disposed twice.
					parent_folder?.Dispose();
					if (!ReferenceEquals(parent_folder, entry_info))
					{
						entry_info?.Dispose();
					}
				}
			}

			// just resolve path to entry
			return GetEntryByPath(entry_path);
		}

		/// <summary>
		/// Looks up an entry by numeric id; lookup errors reach the caller.
		/// </summary>
		public EntryInfo GetEntryById(int entry_id)
		{
			Logger.LogDebugMessage(LogLevel.Information, $"Getting entry by id '{entry_id}'");

			using (global::Laserfiche.RepositoryAccess.EntryInfo entry = Entry.GetEntryInfo(entry_id, _session))
			{
				return GetEntryInfo(entry);
			}
		}

		/// <summary>
		///   Get folder contents.
		/// </summary>
		/// <param name="entry_path">Full path to folder.</param>
		/// <returns>List of folder contents</returns>
		public IEnumerable<EntryInfo> GetFolderContents(string entry_path)
		{
			entry_path = NormalizePath(entry_path);

			Logger.LogDebugMessage(LogLevel.Information, $"Getting parent entry by path '{entry_path}'");

			using (FolderInfo parent = Folder.GetFolderInfo(entry_path, _session))
			{
				// GetChildren returns a list that is already filled, so disposing parent when the
				// using block ends does not affect the result.
				return GetChildren(parent);
			}
		}

		/// <summary>
		/// Get folder contents.
		/// </summary>
		/// <param name="entry_id">Id of folder</param>
		/// <returns>List of folder contents</returns>
		public IEnumerable<EntryInfo> GetFolderContents(int entry_id)
		{
			Logger.LogDebugMessage(LogLevel.Information, $"Getting parent entry by id '{entry_id}'");

			using (FolderInfo parent = Folder.GetFolderInfo(entry_id, _session))
			{
				return GetChildren(parent);
			}
		}

		/// <summary>
		/// Builds a listing of every child of the folder with the listed system columns and copies
		/// each row into an EntryInfo. Rows are numbered from 1 to RowsCount inclusive. The list is
		/// complete before the listing is disposed.
		/// </summary>
		private IEnumerable<EntryInfo> GetChildren(FolderInfo parent)
		{
			EntryListingSettings settings = new EntryListingSettings { EntryFilter = EntryTypeFilter.AllEntries };
			settings.AddColumn(SystemColumn.EntryId);
			settings.AddColumn(SystemColumn.FullPathName);
			settings.AddColumn(SystemColumn.PrimaryEntryType);
			settings.AddColumn(SystemColumn.IndexNumber);
			settings.AddColumn(SystemColumn.IsCheckedOut);
			settings.AddColumn(SystemColumn.MimeType);

			using (FolderListing list = parent.OpenFolderListing(settings, 1000))
			{
				var entries = new List<EntryInfo>();
				for (int curRow = 1; curRow <= list.RowsCount; curRow++)
				{
					EntryInfo entry_info = new EntryInfo();
					entry_info.ID = Convert.ToInt32(list.GetDatum(curRow, SystemColumn.EntryId));
					entry_info.Title = list.GetDatumAsString(curRow, SystemColumn.PrimaryEntryNameOrPath);
					// Trailing backslashes are trimmed before one backslash and the title are
					// added, so "\Docs\" and "Report" give "\Docs\Report".
					entry_info.FullPath = list.GetDatumAsString(curRow, SystemColumn.FullPathName).TrimEnd('\\') + "\\" + entry_info.Title;
					// ConvertToEntryType throws on a type it does not map, so one such row fails
					// the whole listing.
					entry_info.EntryType = ConvertToEntryType((EntryType)Convert.ToInt32(list.GetDatum(curRow, SystemColumn.PrimaryEntryType)));
					// Any nonzero value counts as checked out and is reported as IsLocked.
					entry_info.IsLocked = Convert.ToInt32(list.GetDatum(curRow, SystemColumn.IsCheckedOut)) != 0;
					entry_info.MimeType = list.GetDatumAsString(curRow, SystemColumn.MimeType);

					entries.Add(entry_info);
				}

				return entries;
			}
		}

		/// <summary>
		/// Relies on TryGetEntryInfo returning null for a missing child; a using statement on null
		/// is allowed and disposes nothing.
		/// </summary>
		public bool ChildEntryExists(int parent_id, string entry_name)
		{
			Logger.LogDebugMessage(LogLevel.Information, $"Checking for child entry with name: '{entry_name}', ParentId={parent_id}");

			using (FolderInfo parent = Folder.GetFolderInfo(parent_id, _session))
			{
				using (var child_entry = Entry.TryGetEntryInfo(parent, entry_name, _session))
				{
					return child_entry != null;
				}
			}
		}

		/// <summary>
		/// Unlike ChildEntryExists it calls GetEntryInfo, so a missing child raises an exception
		/// instead of giving null.
		/// </summary>
		public EntryInfo GetEntryByName(int parent_id, string entry_name)
		{
			Logger.LogDebugMessage(LogLevel.Information, $"Getting parent entry by id: {parent_id}");

			using (FolderInfo parent = Folder.GetFolderInfo(parent_id, _session))
			{
				using (var child_entry = Entry.GetEntryInfo(parent, entry_name, _session))
				{
					return GetEntryInfo(child_entry);
				}
			}
		}

		#endregion

		#region Search Functions

		/// <summary>
		/// Runs a search built from the filter and returns at most max_results entries, sorted by
		/// index number in ascending order. For example, 250 matching rows with max_results 100
		/// return rows 1 to 100, and a max_results of 0 or less returns an empty list.
		/// </summary>
		public IEnumerable<EntryInfo> Search(ILFSearchFilter search_filter, int max_results)
		{
			using (var search = new global::Laserfiche.RepositoryAccess.Search(_session))
			{
				var command_string = search_filter.ToSearchString();

				Logger.LogDebugMessage(LogLevel.Information, $"Search Command = \"{command_string}\"");

				search.Command = command_string;

				Logger.LogDebugMessage(LogLevel.Information, $"Full Text Search Limit = {max_results}");

				// max_results is used twice: as the library's full-text result limit and as the
				// cap on rows copied out below.
				search.FullTextSearchResultLimit = max_results;

				Logger.LogDebugMessage(LogLevel.Information, "Starting search");

				// The search has to be started before GetResultListing is asked for its rows.
				search.BeginRun(true);

				SearchListingSettings settings = new SearchListingSettings();
				settings.EntryFilter = EntryTypeFilter.AllEntries;
				settings.SortColumn = new ColumnSpecifier(SystemColumn.IndexNumber);
				settings.SortDirection = SortDirection.Ascending;

				// Add Columns
				settings.AddColumn(SystemColumn.EntryId);
				settings.AddColumn(SystemColumn.FullPathName);
				settings.AddColumn(SystemColumn.PrimaryEntryType);
				settings.AddColumn(SystemColumn.IndexNumber);
				settings.AddColumn(SystemColumn.IsCheckedOut);
				settings.AddColumn(SystemColumn.MimeType);

				using (var list = search.GetResultListing(settings))
				{
					Logger.LogDebugMessage(LogLevel.Information, $"Fetching search results: Count={list.RowsCount}");

					// Caps the row count in the listing itself, whatever the full-text limit did.
					var max_rows = Math.Min(list.RowsCount, max_results);

					var entries = new List<EntryInfo>();
					for (int curRow = 1; curRow <= max_rows; curRow++)
					{
						EntryInfo result = new EntryInfo();
						result.ID = Convert.ToInt32(list.GetDatum(curRow, SystemColumn.EntryId));
						result.Title = list.GetDatumAsString(curRow, SystemColumn.PrimaryEntryNameOrPath);
						// Built the same way as in GetChildren: trailing backslashes are trimmed,
						// then a backslash and the title are added.
						result.FullPath = list.GetDatumAsString(curRow, SystemColumn.FullPathName).TrimEnd('\\') + "\\" + result.Title;
						result.EntryType = ConvertToEntryType((EntryType)Convert.ToInt32(list.GetDatum(curRow, SystemColumn.PrimaryEntryType)));
						result.IsLocked = Convert.ToInt32(list.GetDatum(curRow, SystemColumn.IsCheckedOut)) != 0;
						result.MimeType = list.GetDatumAsString(curRow, SystemColumn.MimeType);

						entries.Add(result);
					}

					return entries;
				}
			}
		}

		/// <summary>
		/// Strict mapping used for listing rows: any type other than the four shown raises an
		/// ArgumentException.
		/// </summary>
		private static EntryTypes ConvertToEntryType(EntryType entry_type)
		{
			switch (entry_type)
			{
				case EntryType.Document:
					return EntryTypes.Document;
				case EntryType.Shortcut:
					return EntryTypes.Shortcut;
				case EntryType.Folder:
					return EntryTypes.Folder;
				case EntryType.Series:
					return EntryTypes.Series;
				default:
					throw new ArgumentException("Value is not valid", nameof(entry_type));
			}
		}

		#endregion

		/// <summary>
		/// Get available link types.
		/// </summary>
		/// <returns>List of link type names.</returns>
		public IEnumerable<string> GetLinkTypes()
		{
			Logger.LogDebugMessage(LogLevel.Information, "Getting link types");

			using (EntryLinkTypeInfoReader link_types = EntryLinkType.EnumAll(_session))
			{
				// SetDocumentLinks matches LinkValue.LinkType against this same SourceLabel, so
				// these strings are the valid link type names.
				return link_types.Select(t => t.SourceLabel).ToList();
			}
		}

		/// <summary>
		/// Closes and drops the session if there is one, then clears the login properties even when
		/// there was none. Exceptions are logged and swallowed, so Connect and Dispose can call it
		/// at any time. If Close throws, the lines after it are skipped and _session and the
		/// properties keep their values.
		/// </summary>
		public void Disconnect()
		{
			try
			{
				if (_session != null)
				{
					Logger.LogDebugMessage(LogLevel.Information, "Terminating connection");

					_session.Close();
					_session = null;
				}

				ServerName = null;
				DatabaseName = null;
				UserName = null;
				Password = null;
				UseSsl = false;
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);
			}
		}

		public IEnumerable<string> GetVolumeNames()
		{
			Logger.LogDebugMessage(LogLevel.Information, "Getting writable volumes");

			// Only writable volumes are listed; GetVolume later resolves names like these when a
			// document is created.
			using (VolumeInfoReader volumes = Volume.EnumAll(VolumeReaderOptions.Writable, _session))
			{
				return volumes.Select(v => v.Name).ToList();
			}
		}

		public IEnumerable<TagInfo> GetAllTags()
		{
			Logger.LogDebugMessage(LogLevel.Information, "Getting tag definitions");

			using (TagInfoReader tags = Tag.EnumAll(_session))
			{
				// Secure tags are filtered out, so only tags without IsSecure are returned.
				return tags.Where(t => !t.IsSecure).Select(t => new TagInfo
				{
					Name = t.Name,
					Description = t.Description
				}).ToList();
			}
		}

		public IEnumerable<string> GetTemplateNames()
		{
			Logger.LogDebugMessage(LogLevel.Information, "Getting template definitions");

			using (TemplateInfoReader templates = Template.EnumAll(_session))
			{
				return templates.Select(t => t.Name).ToList();
			}
		}

		/// <summary>
		/// Checks each supplied value against the template and stores the parsed results in
		/// field.ValidatedValues for CreateDocument to use. Data and Unknown fields are skipped and
		/// their ValidatedValues set to null. A field whose StringValues is null keeps its existing
		/// ValidatedValues. Any failed check throws, so fields after it are not processed.
		/// </summary>
		public void ValidateFieldValues(string template_name, IEnumerable<FieldValue> fields)
		{
			// is only unused fields specified
			if (fields == null) return;

			// get all template field definitions
			TemplateInfo ti = Template.GetInfo(template_name, _session);

			foreach (var field in fields)
			{
				// Alpha template fields are mapped to Data by GetTemplateFields, so they are
				// skipped here and in CreateDocument.
				if (field.Type == TemplateFieldTypes.Data || field.Type == TemplateFieldTypes.Unknown)
				{
					Logger.LogDebugMessage(LogLevel.Warning, $"Ignoring field '{field.Name}'. Type '{field.Type}' is not supported.");
					field.ValidatedValues = null;
					continue;
				}

				Logger.LogDebugMessage(LogLevel.Information, $"Attempting to validate field '{field.Name}' value(s)");

				FieldInfo field_info = ti[field.Name];
				
				if (field.StringValues != null)
				{
					// A required field must have at least one value, and the loop below also
					// rejects any null or empty value for it.
					if (field_info.IsRequired && field.StringValues.Count() == 0)
					{
						throw new Exception(REQUIRED_FIELD_ERROR);
					}

					var validated_values = new List<object>();
					foreach (string field_value in field.StringValues)
					{
						if (field_info.IsRequired && string.IsNullOrEmpty(field_value))
						{
							throw new Exception(REQUIRED_FIELD_ERROR);
						}
						
						// Only String fields are checked against the field's constraint pattern;
						// other types are checked by ParseFieldValue.
						if (field.Type == TemplateFieldTypes.String) ValidateStringUsingRegex(field_info, field_value);

						var value = (object)field_value;
						// An empty value for a Date, Number or other typed field is kept as the
						// raw null or "" string and not parsed. For example, an optional Short
						// field with "" stores "", while "123" stores the ushort 123. List and
						// String values always go through ParseFieldValue, which returns them
						// unchanged.
						if (!string.IsNullOrEmpty(field_value) || field.Type == TemplateFieldTypes.List || field.Type == TemplateFieldTypes.String)
						{
							// validation success - field value parsed to expected Type
							value = ParseFieldValue(field.Name, field.Type, field_value);

							Logger.LogDebugMessage(LogLevel.Verbose, $"Value after validation: {value}");
						}
						validated_values.Add(value);
					}
					
					field.ValidatedValues = validated_values;
				}
			}
		}

		/// <summary>
		/// Looks up each named tag and assigns it to the document in the given order; a name that
		/// cannot be found fails through Tag.GetInfo.
		/// </summary>
		private void SetDocumentTags(DocumentInfo document, IEnumerable<string> tag_names)
		{
			foreach (var tag_name in tag_names)
			{
				global::Laserfiche.RepositoryAccess.TagInfo tag = Tag.GetInfo(tag_name, _session);

				document.AssignTag(tag, "");
			}
		}

		/// <summary>
		/// Each LinkValue is matched by its SourceLabel to the first link type with that label. A
		/// label that is not found throws, and links created before the failure remain. The target
		/// document is opened from LinkTo and disposed after the link is made.
		/// </summary>
		private void SetDocumentLinks(DocumentInfo document_info, IEnumerable<LinkValue> values)
		{
			using (EntryLinkTypeInfoReader link_types = EntryLinkType.EnumAll(_session))
			{
				foreach (LinkValue value in values)
				{
					var type = link_types.FirstOrDefault(t => t.SourceLabel == value.LinkType);
					if (type == null)
					{
						throw new Exception($"Link type {value.LinkType} not found in database!");
					}

					using (var link_to_info = Document.GetDocumentInfo(value.LinkTo, _session))
					{
						document_info.CreateLinkTo(link_to_info, type.Id, "");
					}
				}
			}
		}

		/// <summary>
		/// A null or empty volume name falls back to the volume of the parent folder.
		/// </summary>
		private VolumeInfo GetVolume(string volume_name, FolderInfo folder_info)
		{
			if (string.IsNullOrEmpty(volume_name))
			{
				return Volume.GetInfo(folder_info.VolumeName, _session);
			}
			else
			{
				return Volume.GetInfo(volume_name, _session);
			}
		}

		/// <summary>
		/// The parent must be a folder or a series. auto_rename chooses between letting the
		/// repository rename on a clash and failing. On failure folder_id stays 0 and error_message
		/// holds the exception message.
		/// </summary>
		public bool CreateFolder(int parent_id, string folder_name, bool auto_rename, out int folder_id, out string error_message)
		{
			folder_id = 0;
			error_message = "";

			try
			{
				using (FolderInfo parent_info = Folder.GetFolderInfo(parent_id, _session))
				{
					if (parent_info.EntryType != EntryType.Folder && parent_info.EntryType != EntryType.Series)
					{
						throw new Exception("Parent entry type is not supported");
					}

					var option = auto_rename ? EntryNameOption.AutoRename : EntryNameOption.Error;

					folder_id = Folder.Create(parent_info, folder_name, option, _session);

					return true;
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);

				error_message = e.Message;

				return false;
			}
		}

		/// <summary>
		/// Creates the entry in the folder on the chosen volume, then applies the template and
		/// saves, then assigns tags and links, then imports the file as a new version.
		/// CreateDocument reads only ValidatedValues, so ValidateFieldValues must run on
		/// create_options.FieldValues first or every template field is written as null.
		/// </summary>
		public bool CreateDocument(int folder_id, string document_path, CreateDocumentOptions create_options, out EntryInfo document_info_out, out string error_message)
		{
			error_message = "";
			document_info_out = null;

			try
			{
				Logger.LogDebugMessage(LogLevel.Information, $"Getting parent folder by id: {folder_id}");

				using (FolderInfo folder_info = Folder.GetFolderInfo(folder_id, _session))
				{
					Logger.LogDebugMessage(LogLevel.Information, "Attempting to create new document");

					VolumeInfo volume = GetVolume(create_options.VolumeName, folder_info);

					using (DocumentInfo document_info = new DocumentInfo(_session))
					{
						var option = create_options.AutoRename ? EntryNameOption.AutoRename : EntryNameOption.Error;

						document_info.Create(folder_info, create_options.DocumentName, volume.Name, option);

						if (!string.IsNullOrEmpty(create_options.TemplateName))
						{
							Logger.LogDebugMessage(LogLevel.Information, "Applying template data to document");

							FieldValueCollection fvc = new FieldValueCollection();
							if (create_options.FieldValues != null)
							{
								foreach (FieldValue field in create_options.FieldValues)
								{
									if (field.Type != TemplateFieldTypes.Data && field.Type != TemplateFieldTypes.Unknown)
									{
										// A field with no validated values is written as null, a
										// field with one value is written with Add, and a field
										// with several values is written with AppendValues as an
										// array; for example, ["a", "b"] goes through
										// AppendValues.
										if (field.ValidatedValues == null || !field.ValidatedValues.Any())
										{
											fvc.Add(field.Name, null);
										}
										else if (field.ValidatedValues.Count() == 1)
										{
											fvc.Add(field.Name, field.ValidatedValues.ElementAt(0));
										}
										else
										{
											fvc.AppendValues(field.Name, field.ValidatedValues.ToArray());
										}
									}
								}
							}
							// The template and its values are applied before Save is called inside
							// this branch.
							document_info.SetTemplate(create_options.TemplateName, fvc);

							document_info.Save();
						}

						if (create_options.TagNames != null)
						{
							Logger.LogDebugMessage(LogLevel.Information, "Applying tags to document");

							SetDocumentTags(document_info, create_options.TagNames);
						}

						if (create_options.Links != null)
						{
							Logger.LogDebugMessage(LogLevel.Information, "Applying links to document");

							SetDocumentLinks(document_info, create_options.Links);
						}

						UploadFileToDocument(document_path, create_options.ImportAsElectronicFile, create_options.OcrPages, create_options.OcrOptions, document_info, DocumentActions.NewVersion);

						document_info_out = GetEntryInfo(document_info);

						return true;
					}
				}
			}
			catch (Exception e)
			{
				// Unlike the other write methods, the error message here is prefixed with "Upload
				// document failed: ".
				error_message = $"Upload document failed: {e.Message}";

				Logger.LogException(LogLevel.Error, e, false);

				return false;
			}
		}

		/// <summary>
		/// Refuses a document checked out by another user. It puts the document under version
		/// control if it is not already, imports the file with the NewVersion action, then saves.
		/// </summary>
		public bool UploadRevision(int document_id, string document_path, CreateDocumentOptions create_options, out EntryInfo document_info_out, out string error_message)
		{
			error_message = "";
			document_info_out = null;

			try
			{
				Logger.LogDebugMessage(LogLevel.Information, $"Getting document by id: {document_id}");

				using (DocumentInfo document_info = Document.GetDocumentInfo(document_id, _session))
				{
					Logger.LogDebugMessage(LogLevel.Information, "Checking document version info");

					if (document_info.IsCheckedOut && !document_info.IsCheckedOutByMe(_session))
					{
						throw new Exception("Document is checked out to user: " + document_info.CheckedOutBy.Value);
					}

					if (!document_info.IsUnderVersionControl)
					{
						Logger.LogDebugMessage(LogLevel.Information, "Putting document under version control");

						document_info.PutUnderVersionControl();
					}

					UploadFileToDocument(document_path, create_options.ImportAsElectronicFile, create_options.OcrPages, create_options.OcrOptions, document_info, DocumentActions.NewVersion);

					document_info.Save();

					document_info_out = GetEntryInfo(document_info);

					return true;
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);

				error_message = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Replaces the content of an existing document. It locks the document for checkout,
		/// deletes all its pages and any electronic file, imports the new file, saves, and always
		/// unlocks in the finally block. ReplacePages has no case in UploadFileToDocument's switch,
		/// so page position and overwrite stay as DocumentImporter sets them by default.
		/// </summary>
		public bool ReplaceDocument(int document_id, string document_path, CreateDocumentOptions create_options, out EntryInfo document_info_out, out string error_message)
		{
			document_info_out = null;
			error_message = "";

			try
			{
				Logger.LogDebugMessage(LogLevel.Information, $"Getting document by id: {document_id}");

				using (DocumentInfo document_info = Document.GetDocumentInfo(document_id, _session))
				{
					Logger.LogDebugMessage(LogLevel.Information, "Getting document version control info");

					// The lock is taken before the checkout test, and the finally block below
					// releases it even when that test throws.
					document_info.Lock(LockType.Checkout);
					try
					{
						if (document_info.IsCheckedOut && !document_info.IsCheckedOutByMe(_session))
						{
							throw new Exception("Document is checked out to user: " + document_info.CheckedOutBy.Value);
						}

						if (document_info.PageCount > 0)
						{
							Logger.LogDebugMessage(LogLevel.Information, "Deleting existing document pages on Laserfiche server");

							// Covers every page, for example pages 1 to 7 when PageCount is 7;
							// skipped when the document has no pages.
							PageRange page_range = new PageRange(1, document_info.PageCount);
							document_info.DeletePages(page_range);
						}

						if (document_info.IsElectronicDocument)
						{
							Logger.LogDebugMessage(LogLevel.Information, "Deleting existing electronic file on Laserfiche server");

							document_info.DeleteEdoc();
						}

						UploadFileToDocument(document_path, create_options.ImportAsElectronicFile, create_options.OcrPages, create_options.OcrOptions, document_info, DocumentActions.ReplacePages);

						document_info.Save();

						document_info_out = GetEntryInfo(document_info);

						return true;
					}
					finally
					{
						document_info.Unlock();
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);

				error_message = e.Message;
				return false;
			}
		}

		/// <summary>
		/// For electronic documents the stored file is exported to the system temp folder,
		/// document_tools merges document_path into it with AppendPages, and the merged file is
		/// imported again. The temp file is always deleted. Imaged documents get the new file's
		/// pages added after the existing ones.
		/// </summary>
		public bool AppendDocument(int document_id, string document_path, CreateDocumentOptions create_options, IDocumentToolsBase document_tools, out EntryInfo document_info_out, out string error_message)
		{
			document_info_out = null;
			error_message = "";

			try
			{
				Logger.LogDebugMessage(LogLevel.Information, $"Getting document by id: {document_id}");

				using (DocumentInfo document_info = Document.GetDocumentInfo(document_id, _session))
				{
					Logger.LogDebugMessage(LogLevel.Information, "Getting document version control info");

					if (document_info.IsCheckedOut && !document_info.IsCheckedOutByMe(_session))
					{
						throw new Exception("Document is checked out to user: " + document_info.CheckedOutBy.Value);
					}

					if (document_info.IsElectronicDocument)
					{
						ExportFile(document_info, Path.GetTempPath(), out var exported_file_path);
						try
						{
							// A false return from MergeDocuments is turned into an exception, so
							// the catch below reports it as a failure.
							if (!document_tools.MergeDocuments(document_path, exported_file_path, MergeActions.AppendPages))
							{
								throw new Exception($"Append pages to file '{exported_file_path}' failed");
							}

							UploadFileToDocument(exported_file_path, create_options.ImportAsElectronicFile, create_options.OcrPages, create_options.OcrOptions, document_info, DocumentActions.AppendPages);

							document_info.Save();
						}
						finally
						{
							FileSystemUtil.SafeDeleteFile(exported_file_path, Logger);
						}
					}
					else
					{
						UploadFileToDocument(document_path, create_options.ImportAsElectronicFile, create_options.OcrPages, create_options.OcrOptions, document_info, DocumentActions.AppendPages);

						document_info.Save();
					}

					document_info_out = GetEntryInfo(document_info);

					return true;
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);

				error_message = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Works like AppendDocument, but merges with InsertPages and imports with PrependPages, so
		/// new content goes in front of the existing content.
		/// </summary>
		public bool PrependDocument(int document_id, string document_path, CreateDocumentOptions create_options, IDocumentToolsBase document_tools, out EntryInfo document_info_out, out string error_message)
		{
			document_info_out = null;
			error_message = "";

			try
			{
				Logger.LogDebugMessage(LogLevel.Information, $"Getting document by id: {document_id}");

				using (DocumentInfo document_info = Document.GetDocumentInfo(document_id, _session))
				{
					Logger.LogDebugMessage(LogLevel.Information, "Getting document version control info");

					if (document_info.IsCheckedOut && !document_info.IsCheckedOutByMe(_session))
					{
						throw new Exception("Document is checked out to user: " + document_info.CheckedOutBy.Value);
					}

					if (document_info.IsElectronicDocument)
					{
						ExportFile(document_info, Path.GetTempPath(), out var exported_file_path);
						try
						{
							if (!document_tools.MergeDocuments(document_path, exported_file_path, MergeActions.InsertPages))
							{
								throw new Exception($"Prepend pages to file '{exported_file_path}' failed");
							}

							UploadFileToDocument(exported_file_path, create_options.ImportAsElectronicFile, create_options.OcrPages, create_options.OcrOptions, document_info, DocumentActions.PrependPages);

							document_info.Save();
						}
						finally
						{
							FileSystemUtil.SafeDeleteFile(exported_file_path, Logger);
						}
					}
					else
					{
						UploadFileToDocument(document_path, create_options.ImportAsElectronicFile, create_options.OcrPages, create_options.OcrOptions, document_info, DocumentActions.PrependPages);

						document_info.Save();
					}

					document_info_out = GetEntryInfo(document_info);

					return true;
				}
			}
			catch (Exception e)
			{
				Logger.LogException(LogLevel.Error, e, false);

				error_message = e.Message;
				return false;
			}
		}

		/// <summary>
		/// Imports one local file into the document without saving it; every caller saves
		/// afterwards except CreateDocument, which does not call Save after this step. An
		/// electronic import replaces the stored file whatever document_action is. Page imports use
		/// the action to set where pages go.
		/// </summary>
		private void UploadFileToDocument(string document_path, bool import_as_electronic_file, bool ocr_document, OcrOptions ocr_options, DocumentInfo document_info, DocumentActions document_action)
		{
			DocumentImporter importer = new DocumentImporter();
			importer.Document = document_info;

			string ext = Path.GetExtension(document_path).ToLower();
			// A ".pdf" extension forces electronic import whatever the flag says; ToLower makes
			// the test ignore case, so "Scan.PDF" qualifies.
			import_as_electronic_file = import_as_electronic_file || ext == ".pdf";
			if (import_as_electronic_file)
			{
				Logger.LogDebugMessage(LogLevel.Information, "Uploading electronic file to Laserfiche server");

				string mime_type = MimeTypes.GetMimeType(Path.GetExtension(document_path));

				importer.ImportEdoc(mime_type, document_path);

				Logger.LogDebugMessage(LogLevel.Information, "Upload electronic file completed");
			}
			else
			{
				switch (document_action)
				{
					case DocumentActions.NewVersion:
						{
							Logger.LogDebugMessage(LogLevel.Information, "Uploading document pages to Laserfiche server");

							// Position 1 with overwrite on writes the new pages over the document
							// from the first page.
							importer.PagePosition = 1;
							importer.OverwritePages = true;
							break;
						}
					case DocumentActions.AppendPages:
						{
							Logger.LogDebugMessage(LogLevel.Information, "Appending document pages to Laserfiche document");

							// Position -1 with overwrite off is the setting used to add pages
							// after the existing ones.
							importer.PagePosition = -1;
							importer.OverwritePages = false;
							break;
						}
					case DocumentActions.PrependPages:
						{
							Logger.LogDebugMessage(LogLevel.Information, "Prepending document pages to Laserfiche document");

							importer.PagePosition = 1;
							importer.OverwritePages = false;
							break;
						}
				}

				importer.ImportImages(document_path);

				Logger.LogDebugMessage(LogLevel.Information, "Upload document pages completed");
			}

			// OCR runs after either kind of import whenever the caller asks for it.
			if (ocr_document)
			{
				Logger.LogDebugMessage(LogLevel.Information, "Performing OCR on document pages");

				OcrDocumentPages(document_info, ocr_options);
			}
		}

		/// <summary>
		/// Collects only the pages that have no text. When there are none, the OCR engine is
		/// neither checked nor acquired. Otherwise the engine is taken from OcrEngineManager for
		/// the run and released by the using block. A failed run terminates the engine and throws a
		/// new exception that carries only the original message text.
		/// </summary>
		private void OcrDocumentPages(DocumentInfo document_info, OcrOptions ocr_options)
		{
			PageSet pages = new PageSet();
			foreach (PageInfo page_info in document_info.GetPageInfos())
			{
				if (page_info.HasText == false)
				{
					Logger.LogDebugMessage(LogLevel.Verbose, $"Marking page {page_info.PageNumber} for OCR");

					pages.AddPage(page_info.PageNumber);
				}
			}

			if (pages.GetTotalPageCount() > 0)
			{
				if (!OcrEngine.IsOcrEngineAvailable())
				{
					throw new Exception("OCR engine is unavailable.");
				}

				using (OcrEngineWrapper engine = OcrEngineManager.Acquire(Logger))
				{
					try
					{
						Logger.LogDebugMessage(LogLevel.Information, "Configuring OCR options");

						SetOcrOptions(engine.Instance, ocr_options);

						engine.Instance.Run(document_info, pages);
					}
					catch (Exception e)
					{
						Logger.LogException(LogLevel.Error, e, true);

						engine.Terminate();

						throw new Exception($"Laserfiche OCR document pages failed. Error={e.Message}");
					}
				}
			}
		}

		/// <summary>
		/// Copies every field definition of a template into TemplateFieldInfo. Alpha fields become
		/// Data, any field type not listed becomes Unknown, and List fields also carry their items
		/// as ValidValues. A null default value becomes "".
		/// </summary>
		public IEnumerable<TemplateFieldInfo> GetTemplateFields(string template_name)
		{
			Logger.LogDebugMessage(LogLevel.Information, "Getting template by name: " + template_name);

			TemplateInfo template_info = Template.GetInfo(template_name, _session);

			List<TemplateFieldInfo> fields = new List<TemplateFieldInfo>();
			foreach (FieldInfo field in template_info.Fields)
			{
				TemplateFieldInfo field_info = new TemplateFieldInfo();
				field_info.Name = field.Name;
				field_info.Size = field.Length;
				field_info.Required = field.IsRequired;
				field_info.Regex = field.Constraint;
				field_info.RegexError = field.ConstraintError;
				field_info.DefaultValue = field.DefaultValue?.ToString() ?? "";
				field_info.MultiValued = field.IsMultiValue;

				switch (field.FieldType)
				{
					case FieldType.Alpha:
						{
							field_info.Type = TemplateFieldTypes.Data;
							break;
						}
					case FieldType.Date:
						{
							field_info.Type = TemplateFieldTypes.Date;
							break;
						}
					case FieldType.Datetime:
						{
							field_info.Type = TemplateFieldTypes.DateTime;
							break;
						}
					case FieldType.List:
						{
							field_info.Type = TemplateFieldTypes.List;
							break;
						}
					case FieldType.Long:
						{
							field_info.Type = TemplateFieldTypes.Long;
							break;
						}
					case FieldType.Number:
						{
							field_info.Type = TemplateFieldTypes.Number;
							break;
						}
					case FieldType.Short:
						{
							field_info.Type = TemplateFieldTypes.Short;
							break;
						}
					case FieldType.String:
						{
							field_info.Type = TemplateFieldTypes.String;
							break;
						}
					case FieldType.Time:
						{
							field_info.Type = TemplateFieldTypes.Time;
							break;
						}
					default:
						{
							field_info.Type = TemplateFieldTypes.Unknown;
							break;
						}
				}

				if (field.FieldType == FieldType.List)
				{
					field_info.ValidValues = field.GetItemList().ToList();
				}

				fields.Add(field_info);
			}

			return fields;
		}

		/// <summary>
		/// Checks nothing when the value or the constraint is null or empty. Regex.IsMatch succeeds
		/// on a match anywhere in the value unless the pattern is anchored, so "\d{3}" accepts
		/// "ab123". A failure throws the field's own ConstraintError, or a generic message when
		/// that is empty.
		/// </summary>
		private void ValidateStringUsingRegex(FieldInfo field_info, string value)
		{
			if (!string.IsNullOrEmpty(value) && !string.IsNullOrEmpty(field_info.Constraint) && !Regex.IsMatch(value, field_info.Constraint))
			{
				if (string.IsNullOrEmpty(field_info.ConstraintError))
				{
					throw new Exception(
						$"Field {field_info.Name} has a constraint that must be met before the index card can be assigned to a document. If you do not know what the contraint is, you should contact your Laserfiche administrator.");
				}
				else
				{
					throw new Exception(field_info.ConstraintError);
				}
			}
		}

		/// <summary>
		/// Turns one string into the value type used for the template field. Date, DateTime and
		/// Time all use DateTime.TryParse with the current culture; the culture's short date and
		/// time patterns appear only in the error messages. Number uses decimal.TryParse. List and
		/// String values are returned unchanged.
		/// </summary>
		private object ParseFieldValue(string field_name, TemplateFieldTypes field_type, string s)
		{
			string date_format = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortDatePattern;
			string time_format = System.Globalization.DateTimeFormatInfo.CurrentInfo.ShortTimePattern;

            switch (field_type)
			{
				case TemplateFieldTypes.Date:
					{
						if (DateTime.TryParse(s, out DateTime date_value))
						{
							return date_value;
						}
						throw new Exception(string.Format("The date entered is invalid.\nThe proper date format is '{0}', and the field must contain a valid date.", date_format));
					}
				case TemplateFieldTypes.DateTime:
					{
						if (DateTime.TryParse(s, out DateTime date_value))
						{
							return date_value;
						}
						throw new Exception(string.Format("The date/time entered is invalid.\nThe proper date/time format is '{0} {1}', and the field must contain a valid date/time.", date_format, time_format));
					}
				case TemplateFieldTypes.List:
				case TemplateFieldTypes.String:
					{
						return s;
					}
				case TemplateFieldTypes.Long:
					{
						// Long is parsed as uint and held to the stated limit, so negative numbers
						// and values above 3,999,999,999 fail here.
						if (uint.TryParse(s, out uint long_value) && long_value <= 3999999999)
						{
							return long_value;
						}
						throw new Exception("The Long Integer entered is invalid.\nLong Integer values must be between 0 and 3,999,999,999.");
					}
				case TemplateFieldTypes.Number:
					{
						if (decimal.TryParse(s, out decimal dec_value))
						{
							return dec_value;
						}
						throw new Exception("The number entered is out of range or is too long.");
					}
				case TemplateFieldTypes.Short:
					{
						// Short is parsed as ushort and held to the stated limit of 64,999.
						if (ushort.TryParse(s, out ushort short_value) && short_value <= 64999)
						{
							return short_value;
						}
						throw new Exception("The Short Integer entered is invalid.\nShort Integer values must be between 0 and 64,999.");
					}
				case TemplateFieldTypes.Time:
					{
						if (DateTime.TryParse(s, out DateTime time_value))
						{
							return time_value;
						}
						throw new Exception(string.Format("The time entered is invalid.\nThe proper time format is '{0}', and the field must contain a valid time.", time_format));
					}
				default:
					{
						// Data and Unknown, and any other type without a case, end here.
						throw new ArgumentException(string.Format("Template field type '{0}' is not supported", field_type));
					}
			}
		}

		/// <summary>
		/// Null options leave the engine's settings untouched. A Performance value not named in the
		/// switch leaves OptimizationMode unchanged while Decolumnize is still copied.
		/// </summary>
		private void SetOcrOptions(OcrEngine engine, OcrOptions ocr_options)
		{
			if (ocr_options != null)
			{
				engine.Decolumnize = ocr_options.Decolumnise;

				switch (ocr_options.Performance)
				{
					case OcrPerformance.Accuracy:
						engine.OptimizationMode = OcrOptimizationMode.Accuracy;
						break;
					case OcrPerformance.Balanced:
						engine.OptimizationMode = OcrOptimizationMode.Balanced;
						break;
					case OcrPerformance.Speed:
						engine.OptimizationMode = OcrOptimizationMode.Speed;
						break;
				}
			}
		}

		#region IDisposable Support

		/// <summary>
		/// Disconnects only when called with disposing set to true. After the first call
		/// _isDisposed is true, so later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_isDisposed)
			{
				if (disposing)
				{
					Disconnect();
				}

				_isDisposed = true;
			}
		}

		public void Dispose() { Dispose(true); }

		#endregion
	}
}
