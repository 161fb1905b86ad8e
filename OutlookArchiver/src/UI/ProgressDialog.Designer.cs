namespace OutlookArchiver.UI
{
    partial class ProgressDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.stopProcessingButton = new System.Windows.Forms.Button();
            this.fromLabel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.currentLabel = new System.Windows.Forms.Label();
            this.totalLabel = new System.Windows.Forms.Label();
            this.subjectLabel = new System.Windows.Forms.Label();
            this.receivedDateLabel = new System.Windows.Forms.Label();
            this.senderLabel = new System.Windows.Forms.Label();
            this.objectsLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // stopProcessingButton
            // 
            this.stopProcessingButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.stopProcessingButton.Location = new System.Drawing.Point(238, 143);
            this.stopProcessingButton.Name = "stopProcessingButton";
            this.stopProcessingButton.Size = new System.Drawing.Size(118, 24);
            this.stopProcessingButton.TabIndex = 0;
            this.stopProcessingButton.Text = "Stop Archiving";
            this.stopProcessingButton.UseVisualStyleBackColor = true;
            this.stopProcessingButton.Click += new System.EventHandler(this.stopProcessingButton_Click);
            // 
            // fromLabel
            // 
            this.fromLabel.AutoSize = true;
            this.fromLabel.Location = new System.Drawing.Point(265, 93);
            this.fromLabel.Name = "fromLabel";
            this.fromLabel.Size = new System.Drawing.Size(30, 13);
            this.fromLabel.TabIndex = 1;
            this.fromLabel.Text = "From";
            // 
            // progressBar
            // 
            this.progressBar.Location = new System.Drawing.Point(10, 114);
            this.progressBar.Name = "progressBar";
            this.progressBar.Size = new System.Drawing.Size(345, 23);
            this.progressBar.TabIndex = 2;
            // 
            // currentLabel
            // 
            this.currentLabel.Location = new System.Drawing.Point(204, 93);
            this.currentLabel.Name = "currentLabel";
            this.currentLabel.Size = new System.Drawing.Size(55, 18);
            this.currentLabel.TabIndex = 4;
            this.currentLabel.Text = "12345";
            // 
            // totalLabel
            // 
            this.totalLabel.Location = new System.Drawing.Point(301, 93);
            this.totalLabel.Name = "totalLabel";
            this.totalLabel.Size = new System.Drawing.Size(56, 18);
            this.totalLabel.TabIndex = 5;
            this.totalLabel.Text = "67890";
            // 
            // subjectLabel
            // 
            this.subjectLabel.Location = new System.Drawing.Point(10, 51);
            this.subjectLabel.Name = "subjectLabel";
            this.subjectLabel.Size = new System.Drawing.Size(348, 33);
            this.subjectLabel.TabIndex = 7;
            this.subjectLabel.Text = "Subject =";
            // 
            // receivedDateLabel
            // 
            this.receivedDateLabel.Location = new System.Drawing.Point(10, 30);
            this.receivedDateLabel.Name = "receivedDateLabel";
            this.receivedDateLabel.Size = new System.Drawing.Size(348, 19);
            this.receivedDateLabel.TabIndex = 6;
            this.receivedDateLabel.Text = "Received =";
            // 
            // senderLabel
            // 
            this.senderLabel.Location = new System.Drawing.Point(10, 9);
            this.senderLabel.Name = "senderLabel";
            this.senderLabel.Size = new System.Drawing.Size(348, 22);
            this.senderLabel.TabIndex = 3;
            this.senderLabel.Text = "Sender =";
            // 
            // objectsLabel
            // 
            this.objectsLabel.AutoSize = true;
            this.objectsLabel.Location = new System.Drawing.Point(155, 93);
            this.objectsLabel.Name = "objectsLabel";
            this.objectsLabel.Size = new System.Drawing.Size(43, 13);
            this.objectsLabel.TabIndex = 6;
            this.objectsLabel.Text = "Objects";
            // 
            // ProgressDialog
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.stopProcessingButton;
            this.ClientSize = new System.Drawing.Size(363, 174);
            this.ControlBox = false;
            this.Controls.Add(this.objectsLabel);
            this.Controls.Add(this.totalLabel);
            this.Controls.Add(this.fromLabel);
            this.Controls.Add(this.subjectLabel);
            this.Controls.Add(this.currentLabel);
            this.Controls.Add(this.receivedDateLabel);
            this.Controls.Add(this.senderLabel);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.stopProcessingButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressDialog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Archiving";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button stopProcessingButton;
        private System.Windows.Forms.Label fromLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Label currentLabel;
        private System.Windows.Forms.Label subjectLabel;
        private System.Windows.Forms.Label totalLabel;
        private System.Windows.Forms.Label receivedDateLabel;
        private System.Windows.Forms.Label senderLabel;
        private System.Windows.Forms.Label objectsLabel;
    }
}
