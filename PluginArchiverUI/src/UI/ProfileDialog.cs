/*
 * Lets the user pick a profile and an archiving option, enter a description, and read the choice
 * back through the form's properties. The constructor localizes all captions and binds both combo
 * boxes to lists of key/value pairs, showing each Key and returning each Value. Only after binding
 * does it apply the caller's initial values. The archiving list is built from the enum type passed
 * in, with a leading entry that means no override. Choosing a profile enables or disables the
 * description box, and the Yes and No buttons close the form with those dialog results.
 */
using PluginArchiver.Configuration;
using PluginArchiverUI.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PluginArchiverUI.UI
{
  public class ProfileDialog : Form
  {
    private IContainer components;
    private Panel panel1;
    private Button yesButton;
    private Button noButton;
    private TextBox descriptionTextBox;
    private Label archivingOptionsLabel;
    private Label profileLabel;
    private Label descriptionLabel;
    private ComboBox archivingOptionsComboBox;
    private ComboBox profileComboBox;
    private CheckBox applyToAllCheckBox;

    public Profile SelectedProfile
    {
      // SelectedValue is the Profile stored as the chosen pair's Value, so the cast returns that
      // bound object, or null while nothing is selected.
      get => (Profile) this.profileComboBox.SelectedValue;
      set => this.profileComboBox.SelectedValue = value;
    }

    public int? ArchivingOptions
    {
      // Yields null for the empty-string first entry, since only an int value counts as a chosen
      // option.
      get => this.archivingOptionsComboBox.SelectedValue is int selectedValue ? selectedValue : null;
      // Null selects the first entry by its empty-string value.
      set => this.archivingOptionsComboBox.SelectedValue = value.HasValue ? value : "";
    }

    public string Description
    {
      get => this.descriptionTextBox.Text;
      set => this.descriptionTextBox.Text = value;
    }
    public bool ApplyToAll
    {
      get => this.applyToAllCheckBox.Checked;
      set => this.applyToAllCheckBox.Checked = value;
    }

    /// <summary>
    /// archivingOptionsType must be an enum whose underlying type is int, because each parsed value
    /// is unboxed with an int cast.
    /// </summary>
    public ProfileDialog(
      IEnumerable<Profile> profiles,
      Type archivingOptionsType,
      Profile selectedProfile = null,
      int? archivingOptions = null,
      string description = null,
      bool isApplyToAllCheckBoxVisible = false)
    {
      this.InitializeComponent();
      // InitializeComponent must run first, since it creates these controls and sets English
      // defaults that the localized texts then replace.
      this.Text = Resources.Get("PROFILE_TITLE");
      this.profileLabel.Text = Resources.Get("PROFILE");
      this.archivingOptionsLabel.Text = Resources.Get("ARCHIVING_OPTIONS");
      this.descriptionLabel.Text = Resources.Get("DESCRIPTION");
      this.applyToAllCheckBox.Text = Resources.Get("APPLY_TO_ALL");
      this.yesButton.Text = Resources.Get("YES");
      this.noButton.Text = Resources.Get("NO");
      // Key is the shown text and Value the object handed back, for each KeyValuePair in the list.
      this.profileComboBox.DisplayMember = "Key";
      this.profileComboBox.ValueMember = "Value";
      // Each profile shows its caption, or its Id when the caption is blank, and the Profile
      // object itself is the selected value.
      this.profileComboBox.DataSource = new BindingSource(profiles.Select(p => new KeyValuePair<string, object>(string.IsNullOrWhiteSpace(p.Caption) ? p.Id : p.Caption, p)).ToList(), null);
      // The first entry carries an empty string value, which the ArchivingOptions getter reads as
      // null, meaning the profile's own setting.
      KeyValuePair<string, object>[] profileOption = new KeyValuePair<string, object>[]
      {
        new KeyValuePair<string, object>("<Profile>", "")
      };
      IEnumerable<string> names = Enum.GetNames(archivingOptionsType);
      // An enum name N with value 2 becomes the pair (text for "ARCHIVING_OPTIONS_N", 2), so the
      // combo box returns plain ints rather than enum values.
      Func<string, KeyValuePair<string, object>> toOption = n => new KeyValuePair<string, object>(Resources.Get("ARCHIVING_OPTIONS_" + n), (int) Enum.Parse(archivingOptionsType, n));
      // Drops enum names without a localized text, assuming Resources.Get returns the key itself
      // when no text is found.
      Func<KeyValuePair<string, object>, bool> hasText = o => !o.Key.StartsWith("ARCHIVING_OPTIONS_");
      // Enum.GetNames returns names ordered by value, so the list is the no-override entry
      // followed by the localized options in value order; ToList fixes this once for the
      // BindingSource.
      this.archivingOptionsComboBox.DataSource = new BindingSource(profileOption.Concat(names.Select(toOption).Where(hasText)).ToList(), null);
      this.archivingOptionsComboBox.DisplayMember = "Key";
      this.archivingOptionsComboBox.ValueMember = "Value";
      // Selection is applied only after both data sources are bound, since assigning
      // SelectedValue before binding has nothing to select.
      if (selectedProfile != null)
        this.SelectedProfile = selectedProfile;
      // This runs even when archivingOptions is null, so the no-override entry is selected
      // explicitly.
      this.ArchivingOptions = archivingOptions;
      if (description != null)
        this.Description = description;
      // The designer leaves this box unchecked, so ApplyToAll reads false unless the caller or the
      // user sets it.
      this.applyToAllCheckBox.Visible = isApplyToAllCheckBoxVisible;
    }

    /// <summary>
    /// Description stays enabled until a profile with a description property is chosen; a null
    /// profile leaves it unchanged.
    /// </summary>
    private void profileComboBox_SelectedValueChanged(object sender, EventArgs e)
    {
      if (this.SelectedProfile == null)
        return;
      // A blank or whitespace DescriptionPropertyId disables the box, though any text already in
      // it stays in Description.
      this.descriptionTextBox.Enabled = !string.IsNullOrWhiteSpace(this.SelectedProfile.DescriptionPropertyId);
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Yes is the AcceptButton and No the CancelButton, and the equal minimum and maximum sizes
    /// keep the form from being resized.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel1 = new Panel();
      this.applyToAllCheckBox = new CheckBox();
      this.yesButton = new Button();
      this.noButton = new Button();
      this.descriptionTextBox = new TextBox();
      this.archivingOptionsLabel = new Label();
      this.profileLabel = new Label();
      this.descriptionLabel = new Label();
      this.archivingOptionsComboBox = new ComboBox();
      this.profileComboBox = new ComboBox();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      this.panel1.Controls.Add(this.applyToAllCheckBox);
      this.panel1.Controls.Add(this.yesButton);
      this.panel1.Controls.Add(this.noButton);
      this.panel1.Dock = DockStyle.Bottom;
      this.panel1.Location = new Point(0, 146);
      this.panel1.Margin = new Padding(4);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(429, 62);
      this.panel1.TabIndex = 3;
      this.applyToAllCheckBox.AutoSize = true;
      this.applyToAllCheckBox.Location = new Point(16, 27);
      this.applyToAllCheckBox.Margin = new Padding(4);
      this.applyToAllCheckBox.Name = "applyToAllCheckBox";
      this.applyToAllCheckBox.Size = new Size(136, 21);
      this.applyToAllCheckBox.TabIndex = 190;
      this.applyToAllCheckBox.Text = "Apply to all items";
      this.applyToAllCheckBox.TextAlign = ContentAlignment.MiddleRight;
      this.applyToAllCheckBox.UseVisualStyleBackColor = true;
      this.yesButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.yesButton.DialogResult = DialogResult.Yes;
      this.yesButton.Location = new Point(205, 22);
      this.yesButton.Margin = new Padding(4);
      this.yesButton.Name = "yesButton";
      this.yesButton.Size = new Size(100, 28);
      this.yesButton.TabIndex = 2;
      this.yesButton.Text = "Yes";
      this.yesButton.UseVisualStyleBackColor = true;
      this.noButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.noButton.DialogResult = DialogResult.No;
      this.noButton.Location = new Point(313, 22);
      this.noButton.Margin = new Padding(4);
      this.noButton.Name = "noButton";
      this.noButton.Size = new Size(100, 28);
      this.noButton.TabIndex = 3;
      this.noButton.Text = "No";
      this.noButton.UseVisualStyleBackColor = true;
      this.descriptionTextBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.descriptionTextBox.Location = new Point(137, 83);
      this.descriptionTextBox.Margin = new Padding(4);
      this.descriptionTextBox.Multiline = true;
      this.descriptionTextBox.Name = "descriptionTextBox";
      this.descriptionTextBox.Size = new Size(279, 58);
      this.descriptionTextBox.TabIndex = 107;
      this.archivingOptionsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.archivingOptionsLabel.Location = new Point(-21, 50);
      this.archivingOptionsLabel.Margin = new Padding(4, 0, 4, 0);
      this.archivingOptionsLabel.Name = "archivingOptionsLabel";
      this.archivingOptionsLabel.Size = new Size(149, 24);
      this.archivingOptionsLabel.TabIndex = 105;
      this.archivingOptionsLabel.Text = "Archiving Options";
      this.archivingOptionsLabel.TextAlign = ContentAlignment.TopRight;
      this.profileLabel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
      this.profileLabel.Location = new Point(-23, 16);
      this.profileLabel.Margin = new Padding(4, 0, 4, 0);
      this.profileLabel.Name = "profileLabel";
      this.profileLabel.Size = new Size(152, 24);
      this.profileLabel.TabIndex = 104;
      this.profileLabel.Text = "Profile";
      this.profileLabel.TextAlign = ContentAlignment.TopRight;
      this.descriptionLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      this.descriptionLabel.Location = new Point(9, 87);
      this.descriptionLabel.Margin = new Padding(4, 0, 4, 0);
      this.descriptionLabel.Name = "descriptionLabel";
      this.descriptionLabel.Size = new Size(120, 16);
      this.descriptionLabel.TabIndex = 103;
      this.descriptionLabel.Text = "Description";
      this.descriptionLabel.TextAlign = ContentAlignment.TopRight;
      this.archivingOptionsComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.archivingOptionsComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this.archivingOptionsComboBox.FormattingEnabled = true;
      this.archivingOptionsComboBox.Location = new Point(137, 46);
      this.archivingOptionsComboBox.Margin = new Padding(4);
      this.archivingOptionsComboBox.Name = "archivingOptionsComboBox";
      this.archivingOptionsComboBox.Size = new Size(279, 24);
      this.archivingOptionsComboBox.TabIndex = 106;
      this.profileComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.profileComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this.profileComboBox.FormattingEnabled = true;
      this.profileComboBox.Location = new Point(137, 13);
      this.profileComboBox.Margin = new Padding(4);
      this.profileComboBox.Name = "profileComboBox";
      this.profileComboBox.Size = new Size(279, 24);
      this.profileComboBox.TabIndex = 105;
      this.profileComboBox.SelectedValueChanged += new EventHandler(this.profileComboBox_SelectedValueChanged);
      this.AcceptButton = this.yesButton;
      this.AutoScaleDimensions = new SizeF(8f, 16f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.noButton;
      this.ClientSize = new Size(429, 208);
      this.Controls.Add(this.descriptionTextBox);
      this.Controls.Add(this.archivingOptionsLabel);
      this.Controls.Add(this.profileLabel);
      this.Controls.Add(this.descriptionLabel);
      this.Controls.Add(this.archivingOptionsComboBox);
      this.Controls.Add(this.profileComboBox);
      this.Controls.Add(this.panel1);
      this.Margin = new Padding(4);
      this.MaximumSize = new Size(447, 255);
      this.MinimumSize = new Size(447, 255);
      this.Name = nameof (ProfileDialog);
      this.ShowIcon = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Select profile";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
