/*
 * Uploads a file to Laserfiche as a new document, a new revision, or a replacement, append or
 * prepend of an existing document, and also declares the settings and fields that drive the
 * upload. SettingDefinitions registers the naming conflict and OCR settings,
 * GetBuiltinUploadFieldsAsync declares the fixed fields, and GetCustomUploadFieldsAsync adds the
 * fields of the template named in the Template field. UploadDocumentAsync reads the built-in
 * fields into a CreateDocumentOptions, turns custom fields into template field values, resolves
 * the target entry, and calls the connection method that matches the chosen upload method and the
 * entry's type. The only state shared across calls is the connector, and every method that talks
 * to Laserfiche opens a connection in a using block for that call alone.
 */
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.Sdk.Service;
using PriraTor.Connectors.Sdk.Service.Actions;
using PriraTor.Connectors.Sdk.Service.Actions.Upload;
using PriraTor.Connectors.Sdk.Service.Authorisation;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.Laserfiche.Service.Actions
{
    /// <summary>
    /// Action for upload a document to Laserfiche 
    /// </summary>
    [ActionDescriptor("UploadDocument", "Upload Document", Description = "Upload a new document or revision.")]
    class DocumentUploadProvider : IUpload
    {
        #region Constants

        // Field names
        private const string DOCUMENT_NAME_FIELD_NAME = "Document Name";
        /// <summary>
        /// The value may be an all-digit entry ID or an entry path; ParseEntryFieldValue tells them
        /// apart.
        /// </summary>
        private const string PARENT_FIELD_NAME = "Parent Folder/Document";
        /// <summary>
        /// Parsed with int.Parse alone, so a non-numeric value throws and UploadDocumentAsync
        /// reports it through its general catch.
        /// </summary>
        private const string PARENT_ENTRY_ID_FIELD_NAME = "Parent Entry ID";
        /// <summary>
        /// Setting any of these three fields selects the append, prepend or replace method and
        /// turns auto rename off.
        /// </summary>
        private const string APPEND_DOCUMENT_FIELD_NAME = "Document To Append To";
        private const string PREPEND_DOCUMENT_FIELD_NAME = "Document To Prepend To";
        private const string REPLACE_DOCUMENT_FIELD_NAME = "Document To Replace";
        private const string VOLUME_FIELD_NAME = "Volume";
        private const string TEMPLATE_FIELD_NAME = "Template";
        private const string TAGS_FIELD_NAME = "Tags";
        private const string LINK_TYPE_FIELD_NAME = "Link Type";
        private const string LINK_TO_FIELD_NAME = "Link To";
        /// <summary>
        /// These two fields count as true when the value starts with "Y", "T" or "1", checked
        /// case-sensitively.
        /// </summary>
        private const string IS_ELECTRONIC_FILE_FIELD_NAME = "Is Electronic File";
        private const string GENERATE_SEARCHABLE_TEXT_FIELD_NAME = "Generate Searchable Text";

        // Setting names
        private const string OCR_DECOLUMNISE = "Decolumnise the OCR layout";
        /// <summary>
        /// Serves as both the setting key and its display name.
        /// </summary>
        private const string OCR_PERFORMANCE = "OCR Performance";
        /// <summary>
        /// Setting key read back in UploadDocumentAsync and parsed by NamingConflictActionFromName.
        /// </summary>
        private const string NAMING_CONFLICT_ACTION = "NamingConflictAction";

        // Naming conflict actions
        private const string NAMING_CONFLICT_ACTION_NEW_VERSION = "New Version";
        /// <summary>
        /// These two names must match the cases in NamingConflictActionFromName, because the list
        /// setting offers exactly these values.
        /// </summary>
        private const string NAMING_CONFLICT_ACTION_AUTO_RENAME = "Auto Rename";

        // Field types
        private const string FIELD_TYPE_STRING = "String";
        private const string FIELD_TYPE_DATE = "Date";
        private const string FIELD_TYPE_DATETIME = "Date/Time";
        private const string FIELD_TYPE_LIST = "List";
        private const string FIELD_TYPE_LONG = "Long";
        private const string FIELD_TYPE_NUMBER = "Number";
        private const string FIELD_TYPE_SHORT = "Short";
        private const string FIELD_TYPE_TIME = "Time";
        private const string FIELD_TYPE_DATA = "Data";
        private const string FIELD_TYPE_UNKNOWN = "Unknown";

        // Naming conflict actions
        private readonly string[] NAMING_CONFLICT_ACTIONS = { NAMING_CONFLICT_ACTION_NEW_VERSION, NAMING_CONFLICT_ACTION_AUTO_RENAME };

        // Built-in field types
        private readonly string[] BUILTIN_FIELD_TYPES = { FIELD_TYPE_STRING };

        // Template field types
        private readonly string[] CUSTOM_FIELD_TYPES =
            {
                FIELD_TYPE_STRING,
                FIELD_TYPE_DATA,
                FIELD_TYPE_DATE,
                FIELD_TYPE_DATETIME,
                FIELD_TYPE_LIST,
                FIELD_TYPE_LONG,
                FIELD_TYPE_NUMBER,
                FIELD_TYPE_SHORT,
                FIELD_TYPE_TIME,
                FIELD_TYPE_UNKNOWN
            };

        #endregion Constants
        #region Fields

        /// <summary>
        /// Supplies a connection for each call; no other state is kept between calls.
        /// </summary>
        private readonly Connector _connector;

        #endregion #region Fields
        #region Enums

        /// <summary>
        /// Chosen by whichever location field is non-empty, with the last one read in the built-in
        /// field loop winning; it defaults to NewDocument.
        /// </summary>
        private enum DocumentUploadMethods
        {
            NewDocument,
            AppendDocument,
            PrependDocument,
            ReplaceDocument
        }

        /// <summary>
        /// Parsed from the naming conflict setting; it decides whether an existing document with
        /// the same name becomes the upload target.
        /// </summary>
        private enum NamingConflictActions
        {
            NewVersion,
            AutoRename
        }

        #endregion Enums
        #region Constructors

        public DocumentUploadProvider(Connector connector)
        {
            _connector = connector;
        }

        #endregion Constructors
        #region Methods

        /// <summary>
        /// Registers the three settings whose keys UploadDocumentAsync reads back: the naming
        /// conflict list, which defaults to New Version, the decolumnise check box and the OCR
        /// performance list. Returns true.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings upload_settings)
        {
            upload_settings.AddListSetting(NAMING_CONFLICT_ACTION, "Naming Conflict Action", "Select the action to use for document naming conflicts. Use New Version to upload a new version to the existing document, or Auto Rename to auto rename the upload document.", NAMING_CONFLICT_ACTION_NEW_VERSION, NAMING_CONFLICT_ACTIONS);
            upload_settings.AddCheckBoxSetting(OCR_DECOLUMNISE, "OCR Decolumnise", "Enable this option to make the Laserfiche OCR engine to remove column layout during OCR.", "true", "false");
            upload_settings.AddListSetting(OCR_PERFORMANCE, OCR_PERFORMANCE, "Select the Performance option for the Laserfiche OCR engine.", "Default", OcrOptions.OCR_OPTIONS);
            return true;
        }

        /// <summary>
        /// Converts a template field type into the name shown in the field set. It is the inverse
        /// of TemplateFieldTypeFromName and throws ArgumentException for any enum value not listed.
        /// </summary>
        private static string TemplateFieldTypeToName(TemplateFieldTypes field_type)
        {
            switch (field_type)
            {
                case TemplateFieldTypes.Data:
                    return FIELD_TYPE_DATA;
                case TemplateFieldTypes.Date:
                    return FIELD_TYPE_DATE;
                case TemplateFieldTypes.DateTime:
                    return FIELD_TYPE_DATETIME;
                case TemplateFieldTypes.List:
                    return FIELD_TYPE_LIST;
                case TemplateFieldTypes.Long:
                    return FIELD_TYPE_LONG;
                case TemplateFieldTypes.Number:
                    return FIELD_TYPE_NUMBER;
                case TemplateFieldTypes.Short:
                    return FIELD_TYPE_SHORT;
                case TemplateFieldTypes.String:
                    return FIELD_TYPE_STRING;
                case TemplateFieldTypes.Time:
                    return FIELD_TYPE_TIME;
                case TemplateFieldTypes.Unknown:
                    return FIELD_TYPE_UNKNOWN;
                default:
                    throw new ArgumentException(string.Format("Template field type '{0}' is not valid", field_type));
            }
        }

        /// <summary>
        /// Case-sensitive reverse of TemplateFieldTypeToName: "Date/Time" gives DateTime, while
        /// "date" throws ArgumentException, which UploadDocumentAsync reports as EntityNotFound.
        /// </summary>
        private static TemplateFieldTypes TemplateFieldTypeFromName(string field_type)
        {
            switch (field_type)
            {
                case FIELD_TYPE_DATA:
                    return TemplateFieldTypes.Data;
                case FIELD_TYPE_DATE:
                    return TemplateFieldTypes.Date;
                case FIELD_TYPE_DATETIME:
                    return TemplateFieldTypes.DateTime;
                case FIELD_TYPE_LIST:
                    return TemplateFieldTypes.List;
                case FIELD_TYPE_LONG:
                    return TemplateFieldTypes.Long;
                case FIELD_TYPE_NUMBER:
                    return TemplateFieldTypes.Number;
                case FIELD_TYPE_SHORT:
                    return TemplateFieldTypes.Short;
                case FIELD_TYPE_STRING:
                    return TemplateFieldTypes.String;
                case FIELD_TYPE_TIME:
                    return TemplateFieldTypes.Time;
                case FIELD_TYPE_UNKNOWN:
                    return TemplateFieldTypes.Unknown;
                default:
                    throw new ArgumentException("Template field type name '" + field_type + "' is not valid");
            }
        }

        /// <summary>
        /// Throws ArgumentException for any value other than the two constant names, so an unset or
        /// altered setting stops the upload before any field is read.
        /// </summary>
        private static NamingConflictActions NamingConflictActionFromName(string naming_conflict_action)
        {
            switch (naming_conflict_action)
            {
                case NAMING_CONFLICT_ACTION_AUTO_RENAME:
                    return NamingConflictActions.AutoRename;
                case NAMING_CONFLICT_ACTION_NEW_VERSION:
                    return NamingConflictActions.NewVersion;
                default:
                    throw new ArgumentException("Naming conflict action name '" + naming_conflict_action + "' is not valid");
            }
        }

        /// <summary>
        /// Splits a location value into an ID or a path: "12345" gives entry_id 12345 and an empty
        /// path, and "\Folder\Sub" gives that path with entry_id 0. An all-digit value larger than
        /// int.MaxValue makes int.Parse throw OverflowException.
        /// </summary>
        private static void ParseEntryFieldValue(string field_value, out string entry_path, out int entry_id)
        {
            if (Regex.IsMatch(field_value, "^[0-9]+$")) // Entry ID
            {
                entry_id = int.Parse(field_value);
                entry_path = "";
            }
            else // Entry Path
            {
                entry_path = field_value;
                entry_id = 0;
            }
        }

        /// <summary>
        /// Declares the fixed upload fields, all typed String. Document Name and Parent
        /// Folder/Document need a value, the rest are optional, and arbitrary extra field names may
        /// be typed in using any template field type. Nothing is awaited, so the method runs
        /// synchronously.
        /// </summary>
        public async Task<ActionResult> GetBuiltinUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSetDefinition upload_field_set, CancellationToken cancellation_token)
        {
            upload_field_set.AvailableFieldTypes = CUSTOM_FIELD_TYPES.ToList();
            upload_field_set.AllowArbitraryFieldNameEntry = true;

            upload_field_set.AddField(DOCUMENT_NAME_FIELD_NAME, "", true, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Required);
            upload_field_set.AddField(PARENT_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Required);
            upload_field_set.AddField(PARENT_ENTRY_ID_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(APPEND_DOCUMENT_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(PREPEND_DOCUMENT_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(REPLACE_DOCUMENT_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(VOLUME_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(TEMPLATE_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(TAGS_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(LINK_TYPE_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(LINK_TO_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(IS_ELECTRONIC_FILE_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);
            upload_field_set.AddField(GENERATE_SEARCHABLE_TEXT_FIELD_NAME, "", false, BUILTIN_FIELD_TYPES, FIELD_TYPE_STRING, 0, 0, ValueRequiredTypes.Optional);

            return new ActionResult(StatusCodes.Success);
        }

        /// <summary>
        /// Adds the fields of the template named in the Template field to custom_fields, carrying
        /// over each field's type name, size and required flag.
        /// </summary>
        public async Task<ActionResult> GetCustomUploadFieldsAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields, CancellationToken cancellation_token)
        {
            ActionResult result;

            try
            {
                using (var conn = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    var tempate_name = current_field_set.Fields[TEMPLATE_FIELD_NAME].Value;

                    // An empty template name returns EntityNotFound before any template is
                    // queried.
                    if (string.IsNullOrEmpty(tempate_name))
                    {
                        context.LogDebugMessage(LogLevel.Error, "Template name is required to get custom fields");
                        return new ActionResult(StatusCodes.EntityNotFound, "Template name is required to get custom fields");
                    }

                    foreach (var template_field_info in conn.Instance.GetTemplateFields(tempate_name))
                    {
                        // A field name already present keeps its existing definition, so repeated
                        // calls add no duplicates.
                        if (!custom_fields.Contains(template_field_info.Name))
                        {
                            // A template field marked as required becomes a Required upload field;
                            // any other becomes Optional.
                            ValueRequiredTypes required = template_field_info.Required ? ValueRequiredTypes.Required : ValueRequiredTypes.Optional;
                            TemplateFieldTypes type = template_field_info.Type;
                            custom_fields.AddField(template_field_info.Name, "", false, CUSTOM_FIELD_TYPES, TemplateFieldTypeToName(type), 0, template_field_info.Size, required);
                        }
                    }

                    result = new ActionResult(StatusCodes.Success);
                }
            }
            catch (RuntimeNotFoundException ex)
            {
                // A missing entity, such as an unknown template, is reported as EntityNotFound.
                result = new ActionResult(StatusCodes.EntityNotFound, ex.Message);
            }
            catch (AuthenticationException ex)
            {
                result = new ActionResult(StatusCodes.AuthenticationError, ex.Message);
            }
            catch (Exception ex)
            {
                // Any other exception is logged as Critical and then also reported as
                // EntityNotFound.
                context.LogException(LogLevel.Critical, ex);
                result = new ActionResult(StatusCodes.EntityNotFound, ex.Message);
            }

            return result;
        }

        /// <summary>
        /// Builds the upload options from the field set and settings, resolves the target entry
        /// from a path or ID, and then creates a document in a folder or revises, replaces, appends
        /// to or prepends to a document. The new entry's ID is added to document_references as
        /// DOCID.
        /// </summary>
        public async Task<ActionResult> UploadDocumentAsync(IContext context, ISettings connection_settings, ClientAuthorisation client_authorisation, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, CancellationToken cancellation_token)
        {
            ActionResult result;

            try
            {
                using (var conn = _connector.GetOrCreateConnection(context, connection_settings))
                {
                    // On failure the connection call's output here is logged and returned as the
                    // result message.
                    string new_document_version_id = "";
                    string entry_path = "";
                    // Stays 0 with an empty path when no location field has a value, in which case
                    // the target is looked up by ID 0.
                    int entry_id = 0;
                    string link_type = "";
                    string link_to = "";

                    var options = new CreateDocumentOptions();
                    var document_upload_method = DocumentUploadMethods.NewDocument;

                    // Read before the field loop because the parent fields use it to set
                    // AutoRename.
                    var naming_conflict_action = NamingConflictActionFromName(upload_settings[NAMING_CONFLICT_ACTION].Value);

                    // Empty fields are skipped. Parent Entry ID sets only entry_id and keeps any
                    // path from an earlier field, and a non-empty path takes precedence in the
                    // lookup below.
                    foreach (var field in upload_field_set.BuiltinFields)
                    {
                        if (!string.IsNullOrEmpty(field.Value))
                        {
                            switch (field.Name)
                            {
                                case DOCUMENT_NAME_FIELD_NAME:
                                    options.DocumentName = field.Value;
                                    break;
                                case PARENT_FIELD_NAME:
                                    document_upload_method = DocumentUploadMethods.NewDocument;
                                    options.AutoRename = naming_conflict_action == NamingConflictActions.AutoRename;
                                    ParseEntryFieldValue(field.Value, out entry_path, out entry_id);
                                    break;
                                case PARENT_ENTRY_ID_FIELD_NAME:
                                    document_upload_method = DocumentUploadMethods.NewDocument;
                                    options.AutoRename = naming_conflict_action == NamingConflictActions.AutoRename;
                                    entry_id = int.Parse(field.Value);
                                    break;
                                case APPEND_DOCUMENT_FIELD_NAME:
                                    document_upload_method = DocumentUploadMethods.AppendDocument;
                                    options.AutoRename = false;
                                    ParseEntryFieldValue(field.Value, out entry_path, out entry_id);
                                    break;
                                case PREPEND_DOCUMENT_FIELD_NAME:
                                    document_upload_method = DocumentUploadMethods.PrependDocument;
                                    options.AutoRename = false;
                                    ParseEntryFieldValue(field.Value, out entry_path, out entry_id);
                                    break;
                                case REPLACE_DOCUMENT_FIELD_NAME:
                                    document_upload_method = DocumentUploadMethods.ReplaceDocument;
                                    options.AutoRename = false;
                                    ParseEntryFieldValue(field.Value, out entry_path, out entry_id);
                                    break;
                                case VOLUME_FIELD_NAME:
                                    options.VolumeName = field.Value;
                                    break;
                                case TEMPLATE_FIELD_NAME:
                                    options.TemplateName = field.Value;
                                    break;
                                case TAGS_FIELD_NAME:
                                    // Splits on commas and drops empty entries without trimming:
                                    // "a,,b" gives ["a","b"], while "a, b" gives ["a"," b"].
                                    options.TagNames = field.Value.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                                    break;
                                case LINK_TYPE_FIELD_NAME:
                                    link_type = field.Value;
                                    break;
                                case LINK_TO_FIELD_NAME:
                                    link_to = field.Value;
                                    break;
                                case IS_ELECTRONIC_FILE_FIELD_NAME:
                                    // "Yes", "True" and "1" give true; "yes", "false" and "N" give
                                    // false.
                                    options.ImportAsElectronicFile = field.Value.StartsWith("Y") || field.Value.StartsWith("T") || field.Value.StartsWith("1");
                                    break;
                                case GENERATE_SEARCHABLE_TEXT_FIELD_NAME:
                                    options.OcrPages = field.Value.StartsWith("Y") || field.Value.StartsWith("T") || field.Value.StartsWith("1");
                                    break;
                            }
                        }
                    }

                    // Set the OCR options
                    options.OcrOptions = options.OcrOptions ?? new OcrOptions();
                    // The OCR settings are applied whether or not searchable text generation is
                    // on.
                    options.OcrOptions.Performance = OcrOptions.PerformanceNameToEnum(upload_settings[OCR_PERFORMANCE].Value);
                    options.OcrOptions.Decolumnise = upload_settings[OCR_DECOLUMNISE].Checked;
                    
                    var field_values = new List<FieldValue>();

                    foreach (var field in upload_field_set.CustomFields)
                    {
                        if (!string.IsNullOrEmpty(field.Value))
                        {
                            // A value holds several entries separated by "||" with at most one
                            // optional space on each side: "A || B" and "A||B" both give
                            // ["A","B"]. The selected type name must parse, or the upload throws.
                            field_values.Add(new FieldValue()
                            {
                                Name = field.Name,
                                Type = TemplateFieldTypeFromName(field.SelectedType),
                                StringValues = Regex.Split(field.Value, " ?\\|\\| ?")
                            });
                        }
                    }

                    // Falls back to the file name without extension, so "C:\in\report.pdf" gives
                    // "report".
                    if (string.IsNullOrWhiteSpace(options.DocumentName))
                    {
                        options.DocumentName = Path.GetFileNameWithoutExtension(document_path);
                    }

                    // At most one link is added, and a Link Type with no Link To is ignored.
                    if (!string.IsNullOrEmpty(link_to))
                    {
                        var link_values = new List<LinkValue>();
                        link_values.Add(new LinkValue() { LinkTo = link_to, LinkType = link_type });
                        options.Links = link_values;
                    }

                    // Custom field values are validated and sent only when a template is named,
                    // and validation happens before any upload so bad values throw first. Without
                    // a template they are discarded.
                    if (!string.IsNullOrEmpty(options.TemplateName))
                    {
                        conn.Instance.ValidateFieldValues(options.TemplateName, field_values);
                        options.FieldValues = field_values;
                    }

                    EntryInfo parent_folder = null;

                    if (!string.IsNullOrEmpty(entry_path))
                    {
                        parent_folder = conn.Instance.GetEntryByPath(entry_path, true);
                    }
                    else
                    {
                        parent_folder = conn.Instance.GetEntryById(entry_id);
                    }

                    // When the target is a folder and the method is not a plain new document, or
                    // conflicts should produce a new version, an existing child with the same
                    // document name becomes the target. For example, appending "Invoice" to a
                    // folder that already contains "Invoice" appends to that document, while if no
                    // such document exists the folder stays the target and a new document is
                    // created.
                    if (parent_folder.EntryType == EntryTypes.Folder)
                    {
                        if (document_upload_method != DocumentUploadMethods.NewDocument || naming_conflict_action == NamingConflictActions.NewVersion)
                        {
                            // Check whether the document name already exists
                            if (conn.Instance.ChildEntryExists(parent_folder.ID, options.DocumentName))
                            {
                                parent_folder = conn.Instance.GetEntryByName(parent_folder.ID, options.DocumentName);
                            }
                        }
                    }

                    // The resolved entry's type picks the branch: a document is revised or
                    // extended, a folder receives a new document, and any other type is refused.
                    switch (parent_folder.EntryType)
                    {
                        case EntryTypes.Document:

                            {
                                bool success = false;
                                EntryInfo uploaded_entry = null;

                                switch (document_upload_method)
                                {
                                    // Reached when a parent field pointed straight at a document
                                    // or a same-named child was found under New Version, so the
                                    // file becomes a revision.
                                    case DocumentUploadMethods.NewDocument:
                                        success = conn.Instance.UploadRevision(parent_folder.ID, document_path, options, out uploaded_entry, out new_document_version_id);
                                        break;
                                    case DocumentUploadMethods.ReplaceDocument:
                                        success = conn.Instance.ReplaceDocument(parent_folder.ID, document_path, options, out uploaded_entry, out new_document_version_id);
                                        break;
                                    case DocumentUploadMethods.AppendDocument:
                                        // Append and prepend also receive the context's document
                                        // tools.
                                        success = conn.Instance.AppendDocument(parent_folder.ID, document_path, options, context.DocumentTools, out uploaded_entry, out new_document_version_id);
                                        break;
                                    case DocumentUploadMethods.PrependDocument:
                                        success = conn.Instance.PrependDocument(parent_folder.ID, document_path, options, context.DocumentTools, out uploaded_entry, out new_document_version_id);
                                        break;
                                }

                                if (success)
                                {
                                    context.LogDebugMessage(LogLevel.Verbose, "Uploaded successfully to Laserfiche");
                                    // Records the new entry's ID under the DOCID key, passing the
                                    // same ID for all three value arguments.
                                    document_references.Add("DOCID", "Document ID", uploaded_entry.ID.ToString(), uploaded_entry.ID.ToString(), uploaded_entry.ID.ToString(), DocumentReferenceTypes.ProviderDocumentIDReference);
                                    result = new ActionResult(StatusCodes.Success, null);
                                }
                                else
                                {
                                    context.LogDebugMessage(LogLevel.Error, "Create document failed - " + new_document_version_id);
                                    // A failed connection call gives EntityNotFound with the
                                    // connection's message as the result text.
                                    result = new ActionResult(StatusCodes.EntityNotFound, new_document_version_id);
                                }
                            }
                            break;
                        case EntryTypes.Folder:

                            {
                                // Creates a new document in the folder, and with Auto Rename a
                                // name clash is resolved by options.AutoRename rather than by
                                // revision.
                                if (conn.Instance.CreateDocument(parent_folder.ID, document_path, options, out EntryInfo uploaded_entry, out new_document_version_id))
                                {
                                    context.LogDebugMessage(LogLevel.Verbose, "Uploaded successfully to Laserfiche");
                                    document_references.Add("DOCID", "Document ID", uploaded_entry.ID.ToString(), uploaded_entry.ID.ToString(), uploaded_entry.ID.ToString(), DocumentReferenceTypes.ProviderDocumentIDReference);
                                    result = new ActionResult(StatusCodes.Success, null);
                                }
                                else
                                {
                                    context.LogDebugMessage(LogLevel.Error, "Create document failed - " + new_document_version_id);
                                    result = new ActionResult(StatusCodes.EntityNotFound, new_document_version_id);
                                }
                            }
                            break;
                        // Any entry type other than document or folder is refused without
                        // uploading.
                        default:
                            context.LogDebugMessage(LogLevel.Error, "Cannot upload into entry of type Series or Shortcut");
                            result = new ActionResult(StatusCodes.EntityNotFound, "Cannot upload into entry of type Series or Shortcut");
                            break;
                    }
                }
            }
            catch (RuntimeNotFoundException ex)
            {
                // Exceptions are mapped as in GetCustomUploadFieldsAsync: not found becomes
                // EntityNotFound and authentication failure becomes AuthenticationError.
                result = new ActionResult(StatusCodes.EntityNotFound, ex.Message);
            }
            catch (AuthenticationException ex)
            {
                result = new ActionResult(StatusCodes.AuthenticationError, ex.Message);
            }
            catch (Exception ex)
            {
                // Every other exception, including bad numbers, type names or settings, is logged
                // as Critical and returned as EntityNotFound.
                context.LogException(LogLevel.Critical, ex);
                result = new ActionResult(StatusCodes.EntityNotFound, ex.Message);
            }

            return result;
        }

        #endregion Methods
    }
}
