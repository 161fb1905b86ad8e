/*
 * Asks a localized yes-or-no question in a fixed-size form with an optional apply-to-all box. The
 * caller reads the dialog result and ApplyToAll after the form closes.
 */
using PluginArchiverUI.Localization;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PluginArchiverUI.UI
{
  /// <summary>
  /// Asks whether an item already archived should be archived again; Yes and No are the dialog
  /// results.
  /// </summary>
  public class ReArchiveDialog : Form
  {
    private IContainer components;
    private Panel panel1;
    private Button yesButton;
    private Button noButton;
    private CheckBox applyToAllCheckBox;
    private Label reArchiveLabel;


    public bool ApplyToAll
    {
      get => this.applyToAllCheckBox.Checked;
      set => this.applyToAllCheckBox.Checked = value;
    }

    public ReArchiveDialog(bool isApplyToAllCheckBoxVisible = false)
    {
      this.InitializeComponent();
      // The localized texts replace the English defaults set in InitializeComponent, which must
      // run first.
      this.Text = Resources.Get("REARCHIVE_TITLE_QUESTION");
      this.reArchiveLabel.Text = Resources.Get("REARCHIVE_QUESTION");
      this.applyToAllCheckBox.Text = Resources.Get("APPLY_TO_ALL");
      this.yesButton.Text = Resources.Get("YES");
      this.noButton.Text = Resources.Get("NO");
      // The box starts checked even when it is hidden, so ApplyToAll reads true unless it is set
      // otherwise.
      this.applyToAllCheckBox.Visible = isApplyToAllCheckBoxVisible;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && this.components != null)
        this.components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Enter and Escape both trigger No, so an accidental keypress declines re-archiving;
    /// apply to all starts checked.
    /// </summary>
    private void InitializeComponent()
    {
      this.panel1 = new System.Windows.Forms.Panel();
      this.applyToAllCheckBox = new System.Windows.Forms.CheckBox();
      this.yesButton = new System.Windows.Forms.Button();
      this.noButton = new System.Windows.Forms.Button();
      this.reArchiveLabel = new System.Windows.Forms.Label();
      this.panel1.SuspendLayout();
      this.SuspendLayout();
      this.panel1.Controls.Add(this.applyToAllCheckBox);
      this.panel1.Controls.Add(this.yesButton);
      this.panel1.Controls.Add(this.noButton);
      this.panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.panel1.Location = new System.Drawing.Point(0, 60);
      this.panel1.Margin = new System.Windows.Forms.Padding(4);
      this.panel1.Name = "panel1";
      this.panel1.Size = new System.Drawing.Size(456, 62);
      this.panel1.TabIndex = 84;
      this.applyToAllCheckBox.AutoSize = true;
      this.applyToAllCheckBox.Checked = true;
      this.applyToAllCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
      this.applyToAllCheckBox.Location = new System.Drawing.Point(16, 27);
      this.applyToAllCheckBox.Margin = new System.Windows.Forms.Padding(4);
      this.applyToAllCheckBox.Name = "applyToAllCheckBox";
      this.applyToAllCheckBox.Size = new System.Drawing.Size(136, 21);
      this.applyToAllCheckBox.TabIndex = 190;
      this.applyToAllCheckBox.Text = "Apply to all items";
      this.applyToAllCheckBox.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.applyToAllCheckBox.UseVisualStyleBackColor = true;
      this.yesButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.yesButton.DialogResult = System.Windows.Forms.DialogResult.Yes;
      this.yesButton.Location = new System.Drawing.Point(230, 22);
      this.yesButton.Margin = new System.Windows.Forms.Padding(4);
      this.yesButton.Name = "yesButton";
      this.yesButton.Size = new System.Drawing.Size(100, 28);
      this.yesButton.TabIndex = 2;
      this.yesButton.Text = "Yes";
      this.yesButton.UseVisualStyleBackColor = true;
      this.noButton.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
      this.noButton.DialogResult = System.Windows.Forms.DialogResult.No;
      this.noButton.Location = new System.Drawing.Point(338, 22);
      this.noButton.Margin = new System.Windows.Forms.Padding(4);
      this.noButton.Name = "noButton";
      this.noButton.Size = new System.Drawing.Size(100, 28);
      this.noButton.TabIndex = 3;
      this.noButton.Text = "No";
      this.noButton.UseVisualStyleBackColor = true;
      this.reArchiveLabel.AutoSize = true;
      this.reArchiveLabel.Location = new System.Drawing.Point(12, 11);
      this.reArchiveLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
      this.reArchiveLabel.Name = "reArchiveLabel";
      this.reArchiveLabel.Size = new System.Drawing.Size(415, 17);
      this.reArchiveLabel.TabIndex = 87;
      this.reArchiveLabel.Text = "This item has already been archived. Do you want to re-archive?";
      this.AcceptButton = this.noButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(8f, 16f);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.noButton;
      this.ClientSize = new System.Drawing.Size(456, 122);
      this.Controls.Add(this.reArchiveLabel);
      this.Controls.Add(this.panel1);
      this.Margin = new System.Windows.Forms.Padding(4);
      this.MaximumSize = new System.Drawing.Size(474, 169);
      this.MinimumSize = new System.Drawing.Size(474, 169);
      this.Name = nameof (ReArchiveDialog);
      this.ShowIcon = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Re-archive?";
      this.panel1.ResumeLayout(false);
      this.panel1.PerformLayout();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

  }
}
