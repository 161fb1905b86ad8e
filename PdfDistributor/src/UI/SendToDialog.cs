/*
 * Lets the user pick an enabled distributor profile, or one of its distribution profiles, from a
 * drop-down list, then builds the document's metadata from that choice. The constructor fills the
 * list from the current configuration. Profile and InitCache both read whichever entry is selected
 * when they are called.
 */
using Archive.Data;
using PdfDistributor.Configuration;
using PluginArchiverUI.Localization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PdfDistributor.UI {
  /// <summary>
  /// Asks which enabled distributor profile a document is sent with. A profile with distribution
  /// profiles in its ResourcePath is listed once for each of them, as "caption: distribution id".
  /// </summary>
  public class SendToDialog : Form {
    private Label profileLabel;
    private ComboBox profileComboBox;
    private Button okButton;
    private Button cancelButton;

    public SendToDialog(string fileName) {
      InitializeComponent();
      Text = Resources.Get("DISTRIBUTE_FILE_CAPTION", fileName);
      profileLabel.Text = Resources.Get("PROFILE");
      okButton.Text = Resources.Get("OK");
      cancelButton.Text = Resources.Get("CANCEL");
      // Each entry shows the caption, or the id when the caption is blank, plus the distribution
      // id. For example, a profile with a blank caption, id P1 and distributions A and B gives
      // "P1: A" and "P1: B". DefaultIfEmpty gives a profile without distributions one entry with a
      // null id.
      profileComboBox.DisplayMember = "Key";
      profileComboBox.ValueMember = "Value";
      // Each entry's value is the profile with the id of its distribution, null for none.
      profileComboBox.DataSource = new BindingSource(DistributorConfiguration.GetCurrent().GetEnabledProfiles()
        .SelectMany(p => p.GetDistributionProfileIds().DefaultIfEmpty().Select(d => new KeyValuePair<string, Tuple<DistributorProfile, string>>(
          (string.IsNullOrWhiteSpace(p.Caption) ? p.Id : p.Caption) + (d == null ? "" : ": " + d), Tuple.Create(p, d)))).ToList(), null);
    }

    private Tuple<DistributorProfile, string> Selected => (Tuple<DistributorProfile, string>)profileComboBox.SelectedValue;

    public DistributorProfile Profile => Selected.Item1;

    /// <summary>
    /// The metadata of the document sent under the given id: the profile's properties and the id,
    /// with the settings of the chosen distribution as plain values.
    /// </summary>
    public DxObject InitCache(string id) {
      var dx = new DxObject(properties: Profile.Properties);
      dx.SetPropertyValue(Archive.Data.Properties.id, id);
      // With no distribution chosen, the metadata holds only the profile's properties and the id.
      if (Selected.Item2 != null) {
        Profile.GetDistributionProfile(Selected.Item2).Settings?.ForEach(s => dx.SetValue(s.Id, s.Value));
      }
      return dx;
    }

    private void InitializeComponent() {
      this.profileLabel = new Label();
      this.profileComboBox = new ComboBox();
      this.okButton = new Button();
      this.cancelButton = new Button();
      this.SuspendLayout();
      this.profileLabel.Location = new Point(12, 16);
      this.profileLabel.Name = "profileLabel";
      this.profileLabel.Size = new Size(90, 24);
      this.profileLabel.Text = "Profile";
      this.profileComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.profileComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      this.profileComboBox.Location = new Point(108, 13);
      this.profileComboBox.Name = "profileComboBox";
      this.profileComboBox.Size = new Size(300, 24);
      this.profileComboBox.TabIndex = 0;
      this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.okButton.DialogResult = DialogResult.OK;
      this.okButton.Location = new Point(200, 60);
      this.okButton.Name = "okButton";
      this.okButton.Size = new Size(100, 28);
      this.okButton.TabIndex = 1;
      this.okButton.Text = "OK";
      this.cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.cancelButton.DialogResult = DialogResult.Cancel;
      this.cancelButton.Location = new Point(308, 60);
      this.cancelButton.Name = "cancelButton";
      this.cancelButton.Size = new Size(100, 28);
      this.cancelButton.TabIndex = 2;
      this.cancelButton.Text = "Cancel";
      this.AcceptButton = this.okButton;
      this.CancelButton = this.cancelButton;
      this.ClientSize = new Size(420, 100);
      this.Controls.Add(this.profileLabel);
      this.Controls.Add(this.profileComboBox);
      this.Controls.Add(this.okButton);
      this.Controls.Add(this.cancelButton);
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = nameof(SendToDialog);
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "Distribute";
      this.ResumeLayout(false);
    }
  }
}
