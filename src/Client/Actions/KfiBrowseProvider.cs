/*
 * Backs a KFI field's Browse button with choices read from a Laserfiche repository.
 * SettingDefinitions registers a Browse For mode plus the settings that some modes need, and hooks
 * OnBrowseSetting, which fills Start At Path, Template and List Field at design time from live
 * repository data. At run time ShowBrowseDialog opens a connection and reads the stored mode. It
 * then shows either the folder dialog or a choose-from-list form over link types, tags, templates,
 * volumes or one list field's values. The single chosen entry is added to display_values. List
 * Field browsing and the List Values mode both depend on Template being set first.
 */
using PriraTor.Connectors.Laserfiche.Forms;
using PriraTor.Connectors.Laserfiche.Library;
using PriraTor.Connectors.Sdk;
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PriraTor.Connectors.Laserfiche.Client.Actions
{
    [ActionDescriptor("", "")]
    class KfiBrowseProvider : IKfiBrowse
    {
        #region Constants+Variables
        /// <summary>
        /// Ids of the five settings registered in SettingDefinitions; the browse handler switches
        /// on these ids and ShowBrowseDialog reads the values stored under them.
        /// </summary>
        private const string BROWSE_MODE = "BrowseMode";
        private const string ROOT_PATH = "RootPath";
        private const string SHOW_DOCUMENTS = "ShowDocuments";
        private const string TEMPLATE = "Template";
        private const string LIST_FIELD = "ListField";

        /// <summary>
        /// Each mode name is both a choice shown in the Browse For list and a case label that
        /// ShowBrowseDialog switches on. A stored value that matches none of them falls to the
        /// default case and returns Cancel.
        /// </summary>
        private const string BROWSE_MODE_FOLDERS = "Folders";
        private const string BROWSE_MODE_LINK_TYPES = "Link Types";
        private const string BROWSE_MODE_TAGS = "Tags";
        private const string BROWSE_MODE_TEMPLATES = "Templates";
        private const string BROWSE_MODE_VOLUMES = "Volumes";
        private const string BROWSE_MODE_LIST_VALUES = "List Values";
        /// <summary>
        /// Order in which the Browse For choices are given to the list setting; BROWSE_MODE_FOLDERS
        /// is passed separately as its default.
        /// </summary>
        private readonly string[] BROWSE_MODES = new string[] {
            BROWSE_MODE_FOLDERS,
            BROWSE_MODE_LINK_TYPES,
            BROWSE_MODE_LIST_VALUES,
            BROWSE_MODE_TAGS,
            BROWSE_MODE_TEMPLATES,
            BROWSE_MODE_VOLUMES
        };

        /// <summary>
        /// Used by every handler to open a fresh pooled connection for the duration of one call.
        /// </summary>
        private readonly Connector _connector;
        #endregion

        #region Construction

        public KfiBrowseProvider(Connector connector)
        {
            _connector = connector;
        }
        #endregion

        #region Configuration

        /// <summary>
        /// Every setting is added regardless of mode: Start At Path and Show Documents are read
        /// only in Folders mode, and Template and List Field only in List Values mode. Returns true
        /// after hooking the browse handler.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings kfi_field_settings)
        {
            kfi_field_settings.AddListSetting(
                BROWSE_MODE,
                "Browse For",
                "Select the Browse For option to use when this KFI fields' Browse button (F3) is pressed.",
                ConnectorEditModes.Designable,
                BROWSE_MODE_FOLDERS,
                BROWSE_MODES,
                null,
                null);

            kfi_field_settings.AddBrowseSetting(
                ROOT_PATH,
                "Start At Path",
                "Select the parent folder to display when using the Browse For 'Folders' option.",
                ConnectorBrowseButtons.None,
                ConnectorEditModes.EditableAndDesignable);

            kfi_field_settings.AddCheckBoxSetting(
                SHOW_DOCUMENTS,
                "Show Documents",
                "Select yes to show documents when using the Browse For 'Folders' option.",
                "Yes",
                "No",
                false);

            kfi_field_settings.AddBrowseSetting(
                TEMPLATE,
                TEMPLATE,
                "Select the Laserfiche template to use when browsing for a list field.",
                ConnectorBrowseButtons.None,
                ConnectorEditModes.EditableAndDesignable);

            kfi_field_settings.AddBrowseSetting(
                LIST_FIELD,
                "List Field",
                "Select the Laserfiche field whose list values will be shown when browsing this KFI field.",
                 ConnectorBrowseButtons.None,
                ConnectorEditModes.EditableAndDesignable);


            // One handler serves all browse settings added above and dispatches on the setting id.
            kfi_field_settings.SettingBrowsing += OnBrowseSetting;

            return true;
        }

        private void OnBrowseSetting(object sender, SettingBrowsingEventArgs e)
        {
            try
            {
                IPooledConnection pooled_connection;

                // All three browse cases read from the repository, so without a connection the
                // browse is cancelled before any dialog is shown.
                if (!_connector.CreateConnection(e.Context, e.ConnectionSettings, out pooled_connection))
                {
                    e.Cancel = true;

                    return;
                }

                using (pooled_connection)
                {
                    // Only the three browse settings are handled here; any other id passes through
                    // the switch and leaves the event untouched.
                    string id = e.CurrentSetting.Id;

                    switch (id)
                    {
                        case ROOT_PATH:
                            using (var browse_folder = new BrowseFolder_Form())
                            {
                                // Starts at an empty path with documents hidden, because this
                                // setting only chooses the start folder for Folders mode.
                                if (browse_folder.ShowDialog("", pooled_connection.Instance, false) == System.Windows.Forms.DialogResult.OK)
                                {
                                    e.NewValue = browse_folder.SelectedItemInfo.FullPath;
                                }
                                else
                                {
                                    e.Cancel = true;
                                }
                            }
                            break;


                        // In C# the sections of one switch share a single scope, so the variables
                        // declared here need names distinct from those in the LIST_FIELD section.
                        case TEMPLATE:
                            ActionResult ar;
                            string selected_item;
                            IEnumerable<string> choices;

                            choices = pooled_connection.Instance.GetTemplateNames();

                            // The template names come straight from the repository, so the stored
                            // value is a name that GetTemplateFields and GetFieldListValues can
                            // look up later.
                            ar = e.Context.FormTools.ShowChooseFromListForm("Select a Template", "",
                                                                            choices,
                                                                            null,
                                                                            out selected_item,
                                                                            "",
                                                                            e.Context.OwnerWindow);
                            if (ar == ActionResult.Success)
                            {
                                e.NewValue = selected_item;

                            }
                            else
                            {
                                // Cancelling leaves the new value unset; this return ends the
                                // handler just as the break below would.
                                e.Cancel = true;

                                return;
                            }


                            break;

                        case LIST_FIELD:
                            // The template is read from the current action settings, so Template
                            // must be chosen before List Field can be browsed; a blank or
                            // whitespace name logs a message for the user and cancels.
                            string template_name = e.ActionSettings[TEMPLATE].Value;

                            if (string.IsNullOrWhiteSpace(template_name))
                            {
                                e.Context.LogDebugMessage(LogLevel.Medium, "Template name is required");
                                e.Context.LogUserErrorMessage("Template name is required");

                                e.Cancel = true;

                                return;
                            }

                            // Asks the repository for the fields of the chosen template.
                            var fields = pooled_connection.Instance.GetTemplateFields(template_name);

                            // Only List-type fields are offered, by name; for example a template
                            // with a List field Status and a text field Notes yields just Status.
                            // The null-conditional keeps a null field collection from throwing
                            // here and passes null on to the form.
                            IEnumerable<string> items = fields?.Where(field => field.Type == TemplateFieldTypes.List)
                                                               .Select(field => field.Name);

                            string selected_list_field;

                            if (e.Context.FormTools.ShowChooseFromListForm("Select a List Field", "",
                                                                            items,
                                                                            null,
                                                                            out selected_list_field,
                                                                            "",
                                                                            e.Context.OwnerWindow) == ActionResult.Success)
                            {
                                e.NewValue = selected_list_field;
                            }
                            else
                            {
                                e.Cancel = true;
                            }


                            break;
                    }

                }
            }
            catch (Exception ex)
            {
                // Any exception from the connection, the repository or a form is logged in full,
                // shown to the user and cancels the browse.
                e.Context.LogException(LogLevel.Quiet, ex);
                e.Context.LogUserErrorMessage(ex.Message);

                e.Cancel = true;
            }
        }
        #endregion

        #region Business
        /// <summary>
        /// Reports no hidden data, matching ShowBrowseDialog, which adds only to display_values.
        /// </summary>
        public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
        {
            returns_hidden_data = false;

            return ActionResult.Success;
        }

        /// <summary>
        /// Reports MultiLine for every field, whatever the browse mode or other settings.
        /// </summary>
        public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
        {
            field_type = KfiFieldTypes.MultiLine;

            return ActionResult.Success;
        }

        /// <summary>
        /// Runtime counterpart of the settings: each mode shows one dialog and, on Success, adds
        /// exactly one entry to display_values. The folder mode maps a non-OK dialog result to
        /// Cancel; the list modes return the form's own result unchanged. Missing settings, a
        /// failed connection and exceptions give Failed.
        /// </summary>
        public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            try
            {
                // Both lists are emptied first, so the caller sees only this browse's selection
                // and a cancelled or failed browse leaves them empty.
                display_values?.Clear();
                hidden_values?.Clear();

                IPooledConnection pooled_connection;

                if (!_connector.CreateConnection(context, connection_settings, out pooled_connection))
                    return ActionResult.Failed;

                using (pooled_connection)
                {
                    // The stored mode is matched exactly against the mode constants; the braces
                    // give each case its own scope, which lets every list case reuse the name
                    // result.
                    var browse_mode = kfi_field_settings[BROWSE_MODE].Value;

                    switch (browse_mode)
                    {
                        case BROWSE_MODE_FOLDERS:
                            {
                                context.LogDebugMessage(LogLevel.Verbose, "Browsing folders");
                                string root_path = kfi_field_settings[ROOT_PATH].Value;
                                bool show_documents = kfi_field_settings[SHOW_DOCUMENTS].Checked;


                                using (var browse_folder = new BrowseFolder_Form())
                                {
                                    // Starts at the configured Start At Path and shows documents
                                    // only when Show Documents is checked; the selected item's
                                    // full path becomes the field value.
                                    if (browse_folder.ShowDialog(root_path, pooled_connection.Instance, show_documents) == System.Windows.Forms.DialogResult.OK)
                                    {
                                        display_values.Add(browse_folder.SelectedItemInfo.FullPath);

                                        return ActionResult.Success;
                                    }

                                    return ActionResult.Cancel;
                                }
                            }


                        case BROWSE_MODE_LINK_TYPES:
                            {
                                // Link type names are passed to the list form as they are returned
                                // from the repository.
                                var link_types = pooled_connection.Instance.GetLinkTypes();
                                string selected_link_type;

                                context.LogDebugMessage(LogLevel.Verbose, "Browsing link types");

                                var result = context.FormTools.ShowChooseFromListForm("Select a Link Type", "",
                                                                                link_types,
                                                                                null,
                                                                                out selected_link_type,
                                                                                "",
                                                                                context.OwnerWindow);
                                if (result == ActionResult.Success)
                                {
                                    display_values.Add(selected_link_type);
                                }

                                // Whatever the list form returned, including a cancel, is passed
                                // back unchanged; display_values is filled only on Success.
                                return result;
                            }


                        case BROWSE_MODE_TAGS:
                            {
                                var tags = pooled_connection.Instance.GetAllTags();
                                // Tags are shown by name; a null tag collection stays null through
                                // the null-conditional instead of throwing.
                                var names = tags?.Select(tag => tag.Name);
                                string selected_tag;

                                context.LogDebugMessage(LogLevel.Verbose, "Browsing tags");

                                var result = context.FormTools.ShowChooseFromListForm("Select a Tag", "",
                                                                                    names,
                                                                                    null,
                                                                                    out selected_tag,
                                                                                    "",
                                                                                    context.OwnerWindow);
                                if (result == ActionResult.Success)
                                {
                                    display_values.Add(selected_tag);
                                }

                                return result;
                            }


                        case BROWSE_MODE_TEMPLATES:
                            {
                                // Offers the same template names used to fill the Template setting
                                // at design time.
                                var templates = pooled_connection.Instance.GetTemplateNames();
                                string selected_template;

                                context.LogDebugMessage(LogLevel.Verbose, "Browsing templates");

                                var result = context.FormTools.ShowChooseFromListForm("Select a Template", "",
                                                                                    templates,
                                                                                    null,
                                                                                    out selected_template,
                                                                                    "",
                                                                                    context.OwnerWindow);
                                if (result == ActionResult.Success)
                                {
                                    display_values.Add(selected_template);
                                }

                                return result;
                            }

                        case BROWSE_MODE_VOLUMES:
                            {
                                // Volume names come directly from the repository, and the chosen
                                // name becomes the field value.
                                var volumes = pooled_connection.Instance.GetVolumeNames();
                                string selected_volume;

                                context.LogDebugMessage(LogLevel.Verbose, "Browsing volumes");

                                var result = context.FormTools.ShowChooseFromListForm("Select a Volume", "",
                                                                                    volumes,
                                                                                    null,
                                                                                    out selected_volume,
                                                                                    "",
                                                                                    context.OwnerWindow);
                                if (result == ActionResult.Success)
                                {
                                    display_values.Add(selected_volume);
                                }

                                return result;
                            }


                        case BROWSE_MODE_LIST_VALUES:
                            {
                                // Both names come from design-time settings. Template is checked
                                // before List Field, and either one being blank or whitespace
                                // fails before any repository call.
                                var template_name = kfi_field_settings[TEMPLATE].Value;
                                var list_field_name = kfi_field_settings[LIST_FIELD].Value;

                                if (string.IsNullOrWhiteSpace(template_name))
                                {
                                    context.LogDebugMessage(LogLevel.Medium, "Laserfiche template name is required");
                                    context.LogUserErrorMessage("Laserfiche template name is required");

                                    return ActionResult.Failed;
                                }

                                if (string.IsNullOrWhiteSpace(list_field_name))
                                {
                                    context.LogDebugMessage(LogLevel.Medium, "Laserfiche list field name is required");
                                    context.LogUserErrorMessage("Laserfiche list field name is required");

                                    return ActionResult.Failed;
                                }

                                // Reads the allowed values of the named list field in the named
                                // template.
                                var items = pooled_connection.Instance.GetFieldListValues(template_name, list_field_name);
                                string selected_list_value;

                                context.LogDebugMessage(LogLevel.Verbose, "Browsing template field list values");

                                var result = context.FormTools.ShowChooseFromListForm("Select a List Value", "",
                                                                                    items,
                                                                                    null,
                                                                                    out selected_list_value,
                                                                                    "",
                                                                                    context.OwnerWindow);
                                if (result == ActionResult.Success)
                                {
                                    display_values.Add(selected_list_value);
                                }

                                return result;
                            }
                        // Reached when the stored mode matches no constant, including when it is
                        // null; nothing is shown and Cancel is returned.
                        default:
                            return ActionResult.Cancel;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged in full, shown to the user as a message and reported as
                // Failed.
                context.LogException(LogLevel.Quiet, ex);
                context.LogUserErrorMessage(ex.Message);

                return ActionResult.Failed;
            }
        }

        /// <summary>
        /// Throws NotSupportedException on every call, so no field values are produced through this
        /// method.
        /// </summary>
        public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
