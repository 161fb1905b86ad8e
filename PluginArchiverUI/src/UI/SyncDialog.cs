/*
 * Asks whether to archive a document and lets the user adjust its version, title, subject and
 * description first. The constructor localizes the texts and fills the fields, and the properties
 * read the edited values back. Enter presses Yes and Escape presses No.
 */
using PluginArchiverUI.Localization;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PluginArchiverUI.UI
{
  /// <summary>
  /// Asks whether a document saved in a sync folder should be archived, with its version, title,
  /// subject and description; Yes archives, No does not.
  /// </summary>
  public class SyncDialog : Form
  {
    private IContainer components;
    private Panel panel1;
    private Button yesButton;
    private Button noButton;
    private CheckBox firstVersionCheckBox;
    private Label questionLabel;
    private Label versionLabel;
    private Label titleLabel;
    private Label subjectLabel;
    private Label descriptionLabel;
    private NumericUpDown versionNumericUpDown;
    private TextBox titleTextBox;
    private TextBox subjectTextBox;
    private TextBox descriptionTextBox;

    public int Version
    {
      // Minimum stays at its default 0 and Maximum is int.MaxValue, so the decimal always fits the
      // int cast.
      get => (int) this.versionNumericUpDown.Value;
      // A value below 0 makes NumericUpDown throw ArgumentOutOfRangeException.
      set => this.versionNumericUpDown.Value = value;
    }

    public bool IsFirstVersion
    {
      get => this.firstVersionCheckBox.Checked;
      set => this.firstVersionCheckBox.Checked = value;
    }

    public string Title
    {
      get => this.titleTextBox.Text;
      set => this.titleTextBox.Text = value;
    }

    public string Subject
    {
      get => this.subjectTextBox.Text;
      set => this.subjectTextBox.Text = value;
    }

    public string Description
    {
      get => this.descriptionTextBox.Text;
      set => this.descriptionTextBox.Text = value;
    }

    /// <summary>
    /// The version can only be changed for a new version, the first version choice is offered only
    /// when isFirstVersion is true, and the description only when the profile has a description
    /// property.
    /// </summary>
    public SyncDialog(
      int version,
      bool reArchive,
      bool isNewVersion,
      bool isFirstVersion,
      bool isDescriptionEnabled,
      string title,
      string subject,
      string description)
    {
      this.InitializeComponent();
      this.Text = Resources.Get("SYNC_TITLE");
      // reArchive only changes the question text.
      this.questionLabel.Text = Resources.Get(reArchive ? "REARCHIVE_QUESTION" : "SYNC_QUESTION");
      this.versionLabel.Text = Resources.Get("VERSION");
      this.titleLabel.Text = Resources.Get("TITLE");
      this.subjectLabel.Text = Resources.Get("SUBJECT");
      this.descriptionLabel.Text = Resources.Get("DESCRIPTION");
      this.firstVersionCheckBox.Text = Resources.Get("FIRST_VERSION");
      this.yesButton.Text = Resources.Get("YES");
      this.noButton.Text = Resources.Get("NO");
      // Set even when the control is disabled next, so a fixed version is still shown and
      // returned.
      this.Version = version;
      this.versionNumericUpDown.Enabled = isNewVersion;
      // Hidden, not disabled: the box stays unchecked from the designer, so IsFirstVersion is
      // false unless it is set.
      this.firstVersionCheckBox.Visible = isFirstVersion;
      // Disabled, the box still shows and returns the given description.
      this.descriptionTextBox.Enabled = isDescriptionEnabled;
      this.Title = title;
      this.Subject = subject;
      this.Description = description;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Fields sit on the form, with the check box and buttons on a bottom-docked panel; equal
    /// minimum and maximum sizes stop resizing.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel1 = new Panel();
      this.firstVersionCheckBox = new CheckBox();
      this.yesButton = new Button();
      this.noButton = new Button();
      this.questionLabel = new Label();
      this.versionLabel = new Label();
      this.titleLabel = new Label();
      this.subjectLabel = new Label();
      this.descriptionLabel = new Label();
      this.versionNumericUpDown = new NumericUpDown();
      this.titleTextBox = new TextBox();
      this.subjectTextBox = new TextBox();
      this.descriptionTextBox = new TextBox();
      this.panel1.SuspendLayout();
      ((ISupportInitialize) this.versionNumericUpDown).BeginInit();
      this.SuspendLayout();
      this.panel1.Controls.Add(this.firstVersionCheckBox);
      this.panel1.Controls.Add(this.yesButton);
      this.panel1.Controls.Add(this.noButton);
      this.panel1.Dock = DockStyle.Bottom;
      this.panel1.Location = new Point(0, 200);
      this.panel1.Margin = new Padding(4);
      this.panel1.Name = "panel1";
      this.panel1.Size = new Size(456, 62);
      this.panel1.TabIndex = 5;
      this.firstVersionCheckBox.AutoSize = true;
      this.firstVersionCheckBox.Location = new Point(16, 27);
      this.firstVersionCheckBox.Margin = new Padding(4);
      this.firstVersionCheckBox.Name = "firstVersionCheckBox";
      this.firstVersionCheckBox.Size = new Size(136, 21);
      this.firstVersionCheckBox.TabIndex = 1;
      this.firstVersionCheckBox.Text = "Start as first version";
      this.firstVersionCheckBox.TextAlign = ContentAlignment.MiddleRight;
      this.firstVersionCheckBox.UseVisualStyleBackColor = true;
      this.yesButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.yesButton.DialogResult = DialogResult.Yes;
      this.yesButton.Location = new Point(230, 22);
      this.yesButton.Margin = new Padding(4);
      this.yesButton.Name = "yesButton";
      this.yesButton.Size = new Size(100, 28);
      this.yesButton.TabIndex = 2;
      this.yesButton.Text = "Yes";
      this.yesButton.UseVisualStyleBackColor = true;
      this.noButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      this.noButton.DialogResult = DialogResult.No;
      this.noButton.Location = new Point(338, 22);
      this.noButton.Margin = new Padding(4);
      this.noButton.Name = "noButton";
      this.noButton.Size = new Size(100, 28);
      this.noButton.TabIndex = 3;
      this.noButton.Text = "No";
      this.noButton.UseVisualStyleBackColor = true;
      this.questionLabel.AutoSize = true;
      this.questionLabel.Location = new Point(12, 11);
      this.questionLabel.Margin = new Padding(4, 0, 4, 0);
      this.questionLabel.Name = "questionLabel";
      this.questionLabel.Size = new Size(415, 17);
      this.questionLabel.TabIndex = 100;
      this.questionLabel.Text = "Do you want to archive this document?";
      this.versionLabel.Location = new Point(9, 44);
      this.versionLabel.Margin = new Padding(4, 0, 4, 0);
      this.versionLabel.Name = "versionLabel";
      this.versionLabel.Size = new Size(120, 24);
      this.versionLabel.TabIndex = 101;
      this.versionLabel.Text = "Version";
      this.versionLabel.TextAlign = ContentAlignment.TopRight;
      this.versionNumericUpDown.Location = new Point(137, 40);
      this.versionNumericUpDown.Margin = new Padding(4);
      this.versionNumericUpDown.Maximum = new decimal(int.MaxValue);
      this.versionNumericUpDown.Name = "versionNumericUpDown";
      this.versionNumericUpDown.Size = new Size(100, 22);
      this.versionNumericUpDown.TabIndex = 1;
      this.titleLabel.Location = new Point(9, 76);
      this.titleLabel.Margin = new Padding(4, 0, 4, 0);
      this.titleLabel.Name = "titleLabel";
      this.titleLabel.Size = new Size(120, 24);
      this.titleLabel.TabIndex = 102;
      this.titleLabel.Text = "Title";
      this.titleLabel.TextAlign = ContentAlignment.TopRight;
      this.titleTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.titleTextBox.Location = new Point(137, 72);
      this.titleTextBox.Margin = new Padding(4);
      this.titleTextBox.Name = "titleTextBox";
      this.titleTextBox.Size = new Size(303, 22);
      this.titleTextBox.TabIndex = 2;
      this.subjectLabel.Location = new Point(9, 108);
      this.subjectLabel.Margin = new Padding(4, 0, 4, 0);
      this.subjectLabel.Name = "subjectLabel";
      this.subjectLabel.Size = new Size(120, 24);
      this.subjectLabel.TabIndex = 103;
      this.subjectLabel.Text = "Subject";
      this.subjectLabel.TextAlign = ContentAlignment.TopRight;
      this.subjectTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.subjectTextBox.Location = new Point(137, 104);
      this.subjectTextBox.Margin = new Padding(4);
      this.subjectTextBox.Name = "subjectTextBox";
      this.subjectTextBox.Size = new Size(303, 22);
      this.subjectTextBox.TabIndex = 3;
      this.descriptionLabel.Location = new Point(9, 140);
      this.descriptionLabel.Margin = new Padding(4, 0, 4, 0);
      this.descriptionLabel.Name = "descriptionLabel";
      this.descriptionLabel.Size = new Size(120, 24);
      this.descriptionLabel.TabIndex = 104;
      this.descriptionLabel.Text = "Description";
      this.descriptionLabel.TextAlign = ContentAlignment.TopRight;
      this.descriptionTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.descriptionTextBox.Location = new Point(137, 136);
      this.descriptionTextBox.Margin = new Padding(4);
      this.descriptionTextBox.Multiline = true;
      this.descriptionTextBox.Name = "descriptionTextBox";
      this.descriptionTextBox.Size = new Size(303, 58);
      this.descriptionTextBox.TabIndex = 4;
      this.AcceptButton = this.yesButton;
      this.AutoScaleDimensions = new SizeF(8f, 16f);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.CancelButton = this.noButton;
      this.ClientSize = new Size(456, 262);
      this.Controls.Add(this.questionLabel);
      this.Controls.Add(this.versionLabel);
      this.Controls.Add(this.versionNumericUpDown);
      this.Controls.Add(this.titleLabel);
      this.Controls.Add(this.titleTextBox);
      this.Controls.Add(this.subjectLabel);
      this.Controls.Add(this.subjectTextBox);
      this.Controls.Add(this.descriptionLabel);
      this.Controls.Add(this.descriptionTextBox);
      this.Controls.Add(this.panel1);
      this.Margin = new Padding(4);
      this.MaximumSize = new Size(474, 309);
      this.MinimumSize = new Size(474, 309);
      this.Name = nameof (SyncDialog);
      this.ShowIcon = false;
      this.StartPosition = FormStartPosition.CenterParent;
      this.Text = "Archive document";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      ((ISupportInitialize) this.versionNumericUpDown).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
