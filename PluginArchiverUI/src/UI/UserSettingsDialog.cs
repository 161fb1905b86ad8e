/*
 * Edits the language, options editor flag, display name, e-mail address and machine name held in
 * the user settings. The constructor localizes the texts, binds the language list, takes Clone()
 * of the current settings and loads each value into a control. GetUserSettings writes the controls
 * back into that same object and returns it, leaving saving to the caller.
 */
using PluginArchiver.Configuration;
using PluginArchiverUI.Localization;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Tools.Utilities.Util;

namespace PluginArchiverUI.UI
{
  /// <summary>
  /// Edits the current user settings: language, options editor, display name, e-mail address and
  /// machine name. OK is the dialog result on which the callers save GetUserSettings().
  /// </summary>
  public class UserSettingsDialog : Form
  {
    private IContainer components;
    private Panel panel1;
    private Button okButton;
    private Button cancelButton;
    private Label languageLabel;
    private Label displayNameLabel;
    private Label emailAddressLabel;
    private Label machineNameLabel;
    private ComboBox languageComboBox;
    private CheckBox archiverOptionsEditorEnabledCheckBox;
    private TextBox displayNameTextBox;
    private TextBox emailAddressTextBox;
    private TextBox machineNameTextBox;
    /// <summary>
    /// GetUserSettings returns this same instance on every call.
    /// </summary>
    private UserSettings userSettings;

    public UserSettingsDialog()
    {
      this.InitializeComponent();
      this.Text = Resources.Get("USER_SETTINGS_TITLE");
      this.languageLabel.Text = Resources.Get("LANGUAGE");
      this.archiverOptionsEditorEnabledCheckBox.Text = Resources.Get("ARCHIVER_OPTIONS_EDITOR_ENABLED");
      this.displayNameLabel.Text = Resources.Get("DISPLAY_NAME");
      this.emailAddressLabel.Text = Resources.Get("EMAIL_ADDRESS");
      this.machineNameLabel.Text = Resources.Get("MACHINE_NAME");
      this.okButton.Text = Resources.Get("OK");
      this.cancelButton.Text = Resources.Get("CANCEL");
      // Each language shows its English name, and its id is the selected value.
      this.languageComboBox.DisplayMember = "Value";
      this.languageComboBox.ValueMember = "Key";
      // DataSource comes after DisplayMember and ValueMember, so items bind by Key and Value from
      // the start.
      this.languageComboBox.DataSource = new BindingSource(UserSettings.languages, null);
      // A copy, so the current settings stay as they are until the caller saves.
      this.userSettings = PluginArchiver.Configuration.Configuration.UserSettings.Clone();
      // Set after binding, as the stored id is matched against the bound Key values.
      this.languageComboBox.SelectedValue = this.userSettings.GetSettingValue(UserSettings.language);
      // A missing flag reads as false.
      this.archiverOptionsEditorEnabledCheckBox.Checked = this.userSettings.GetSettingValueOrDefault(UserSettings.archiverOptionsEditorEnabled, false);
      // These three keys are read here and written back under the same names in GetUserSettings.
      this.displayNameTextBox.Text = this.userSettings.GetSettingValue(SysInfoUtil.UserPrincipal_DisplayName);
      this.emailAddressTextBox.Text = this.userSettings.GetSettingValue(SysInfoUtil.UserPrincipal_EmailAddress);
      this.machineNameTextBox.Text = this.userSettings.GetSettingValue(SysInfoUtil.Environment_MachineName);
    }

    /// <summary>
    /// Writes every control whatever the dialog result, so checking for OK is left to the caller.
    /// </summary>
    public UserSettings GetUserSettings()
    {
      // SelectedValue is the Key of the chosen entry, or null with no selection.
      this.userSettings.SetSettingValue(UserSettings.language, (string) this.languageComboBox.SelectedValue);
      // Stored as text: true becomes "True", false becomes "False".
      this.userSettings.SetSettingValue(UserSettings.archiverOptionsEditorEnabled, this.archiverOptionsEditorEnabledCheckBox.Checked.ToString());
      this.userSettings.SetSettingValue(SysInfoUtil.UserPrincipal_DisplayName, this.displayNameTextBox.Text);
      this.userSettings.SetSettingValue(SysInfoUtil.UserPrincipal_EmailAddress, this.emailAddressTextBox.Text);
      this.userSettings.SetSettingValue(SysInfoUtil.Environment_MachineName, this.machineNameTextBox.Text);
      return this.userSettings;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Fields sit on the form and OK and Cancel on a bottom-docked panel; Enter presses OK, Escape
    /// presses Cancel, and equal minimum and maximum sizes stop resizing.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel1 = new Panel();
      this.okButton = new Button();
      this.cancelButton = new Button();
      this.languageLabel = new Label();
      this.displayNameLabel = new Label();
      this.emailAddressLabel = new Label();
      this.machineNameLabel = new Label();
      this.languageComboBox = new ComboBox();
      this.archiverOptionsEditorEnabledCheckBox = new CheckBox();
      this.displayNameTextBox = new TextBox();
      this.emailAddressTextBox = new TextBox();
      this.machineNameTextBox = new TextBox();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      this.panel1.Controls.Add(this.okButton);
      this.panel1.Controls.Add(this.cancelButton);
      this.panel1.Dock = DockStyle.Bottom;
      this.panel1.Location = new Point(0, 180);
      this.panel1.Margin = new Padding(4);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(456, 62);
      this.panel1.TabIndex = 6;
      this.okButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.okButton.DialogResult = DialogResult.OK;
      this.okButton.Location = new Point(230, 22);
      this.okButton.Margin = new Padding(4);
      this.okButton.Name = "okButton";
      this.okButton.Size = new Size(100, 28);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "OK";
      this.okButton.UseVisualStyleBackColor = true;
      this.cancelButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.cancelButton.DialogResult = DialogResult.Cancel;
      this.cancelButton.Location = new Point(338, 22);
      this.cancelButton.Margin = new Padding(4);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new Size(100, 28);
      this.cancelButton.TabIndex = 2;
      this.cancelButton.Text = "Cancel";
      this.cancelButton.UseVisualStyleBackColor = true;
      this.languageLabel.Location = new Point(9, 17);
      this.languageLabel.Margin = new Padding(4, 0, 4, 0);
      this.languageLabel.Name = "languageLabel";
      this.languageLabel.Size = new Size(120, 24);
      this.languageLabel.TabIndex = 101;
      this.languageLabel.Text = "Language";
      this.languageLabel.TextAlign = ContentAlignment.TopRight;
      this.languageComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.languageComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this.languageComboBox.FormattingEnabled = true;
      this.languageComboBox.Location = new Point(137, 13);
      this.languageComboBox.Margin = new Padding(4);
      this.languageComboBox.Name = "languageComboBox";
      this.languageComboBox.Size = new Size(303, 24);
      this.languageComboBox.TabIndex = 1;
      this.archiverOptionsEditorEnabledCheckBox.AutoSize = true;
      this.archiverOptionsEditorEnabledCheckBox.Location = new Point(137, 47);
      this.archiverOptionsEditorEnabledCheckBox.Margin = new Padding(4);
      this.archiverOptionsEditorEnabledCheckBox.Name = "archiverOptionsEditorEnabledCheckBox";
      this.archiverOptionsEditorEnabledCheckBox.Size = new Size(303, 21);
      this.archiverOptionsEditorEnabledCheckBox.TabIndex = 2;
      this.archiverOptionsEditorEnabledCheckBox.Text = "Edit options with the options editor";
      this.archiverOptionsEditorEnabledCheckBox.UseVisualStyleBackColor = true;
      this.displayNameLabel.Location = new Point(9, 83);
      this.displayNameLabel.Margin = new Padding(4, 0, 4, 0);
      this.displayNameLabel.Name = "displayNameLabel";
      this.displayNameLabel.Size = new Size(120, 24);
      this.displayNameLabel.TabIndex = 102;
      this.displayNameLabel.Text = "Display name";
      this.displayNameLabel.TextAlign = ContentAlignment.TopRight;
      this.displayNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.displayNameTextBox.Location = new Point(137, 79);
      this.displayNameTextBox.Margin = new Padding(4);
      this.displayNameTextBox.Name = "displayNameTextBox";
      this.displayNameTextBox.Size = new Size(303, 22);
      this.displayNameTextBox.TabIndex = 3;
      this.emailAddressLabel.Location = new Point(9, 116);
      this.emailAddressLabel.Margin = new Padding(4, 0, 4, 0);
      this.emailAddressLabel.Name = "emailAddressLabel";
      this.emailAddressLabel.Size = new Size(120, 24);
      this.emailAddressLabel.TabIndex = 103;
      this.emailAddressLabel.Text = "E-mail address";
      this.emailAddressLabel.TextAlign = ContentAlignment.TopRight;
      this.emailAddressTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.emailAddressTextBox.Location = new Point(137, 112);
      this.emailAddressTextBox.Margin = new Padding(4);
      this.emailAddressTextBox.Name = "emailAddressTextBox";
      this.emailAddressTextBox.Size = new Size(303, 22);
      this.emailAddressTextBox.TabIndex = 4;
      this.machineNameLabel.Location = new Point(9, 149);
      this.machineNameLabel.Margin = new Padding(4, 0, 4, 0);
      this.machineNameLabel.Name = "machineNameLabel";
      this.machineNameLabel.Size = new Size(120, 24);
      this.machineNameLabel.TabIndex = 104;
      this.machineNameLabel.Text = "Machine name";
      this.machineNameLabel.TextAlign = ContentAlignment.TopRight;
      this.machineNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.machineNameTextBox.Location = new Point(137, 145);
      this.machineNameTextBox.Margin = new Padding(4);
      this.machineNameTextBox.Name = "machineNameTextBox";
      this.machineNameTextBox.Size = new Size(303, 22);
      this.machineNameTextBox.TabIndex = 5;
      this.AcceptButton = this.okButton;
      this.AutoScaleDimensions = new SizeF(8f, 16f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new Size(456, 242);
      this.Controls.Add(this.languageLabel);
      this.Controls.Add(this.languageComboBox);
      this.Controls.Add(this.archiverOptionsEditorEnabledCheckBox);
      this.Controls.Add(this.displayNameLabel);
      this.Controls.Add(this.displayNameTextBox);
      this.Controls.Add(this.emailAddressLabel);
      this.Controls.Add(this.emailAddressTextBox);
      this.Controls.Add(this.machineNameLabel);
      this.Controls.Add(this.machineNameTextBox);
      this.Controls.Add(this.panel1);
      this.Margin = new Padding(4);
      this.MaximumSize = new Size(474, 289);
      this.MinimumSize = new Size(474, 289);
      this.Name = nameof (UserSettingsDialog);
      this.ShowIcon = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "User Settings";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
