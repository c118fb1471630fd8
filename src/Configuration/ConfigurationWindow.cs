/*
 * Provides a WinForms dialog that collects a Spotify client ID and secret and runs authorization.
 * Authorize is enabled only while both text boxes hold text. A click creates the plugin folders
 * and then calls SpotyPortalConfigService.Authorize on the UI thread, so the dialog responds again
 * only after that call returns.
 */
namespace SpotyPortal.Configuration
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using global::SpotyPortal.ApplicationServices;
    public class ConfigurationWindow : Form
    {
        private IContainer components;

        private readonly SpotyPortalConfigService configService;

        public ConfigurationWindow()
        {
            this.InitializeComponent();
            // Starts disabled because both boxes are empty after InitializeComponent.
            this.authorizeButton.Enabled = false;
            this.configService = new SpotyPortalConfigService();

        }

        /// <summary>
        /// Disposes designer components only when called with disposing true, then defers to Form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Both handlers test both boxes, so clearing either one disables the button again.
        /// </summary>
        private void clientIdTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.clientIdTextBox.Text) && !string.IsNullOrEmpty(this.clientSecretTextBox.Text))
            {
                this.authorizeButton.Enabled = true;
            }
            else
            {
                this.authorizeButton.Enabled = false;
            }
        }

        private void clientSecretTextBox_TextChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(this.clientIdTextBox.Text) && !string.IsNullOrEmpty(this.clientSecretTextBox.Text))
            {
                this.authorizeButton.Enabled = true;
            }
            else
            {
                this.authorizeButton.Enabled = false;
            }
        }

        private void closeButton_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Folders come first so they exist when the configuration is written. No redirect is
        /// passed, so the default callback address is used.
        /// </summary>
        private void authorizeButton_Click(object sender, EventArgs e)
        {
            this.configService.CreateSpotyPortalFolders();
            this.configService.Authorize(this.clientIdTextBox.Text, this.clientSecretTextBox.Text);
        }

        /// <summary>
        /// Designer layout: labels above text boxes, with Authorize and Close along the bottom;
        /// TabIndex sets the keyboard order.
        /// </summary>
        private void InitializeComponent()
        {
            this.clientIdLabel = new System.Windows.Forms.Label();
            this.clientIdTextBox = new System.Windows.Forms.TextBox();
            this.clientSecretLabel = new System.Windows.Forms.Label();
            this.clientSecretTextBox = new System.Windows.Forms.TextBox();
            this.authorizeButton = new System.Windows.Forms.Button();
            this.closeButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // clientIdLabel
            // 
            this.clientIdLabel.AutoSize = true;
            this.clientIdLabel.Location = new System.Drawing.Point(12, 9);
            this.clientIdLabel.Name = "clientIdLabel";
            this.clientIdLabel.Size = new System.Drawing.Size(47, 13);
            this.clientIdLabel.TabIndex = 0;
            this.clientIdLabel.Text = "Client ID";
            // 
            // clientIdTextBox
            // 
            this.clientIdTextBox.Location = new System.Drawing.Point(12, 25);
            this.clientIdTextBox.Name = "clientIdTextBox";
            this.clientIdTextBox.Size = new System.Drawing.Size(272, 20);
            this.clientIdTextBox.TabIndex = 1;
            this.clientIdTextBox.TextChanged += new System.EventHandler(this.clientIdTextBox_TextChanged);
            // 
            // clientSecretLabel
            // 
            this.clientSecretLabel.AutoSize = true;
            this.clientSecretLabel.Location = new System.Drawing.Point(12, 57);
            this.clientSecretLabel.Name = "clientSecretLabel";
            this.clientSecretLabel.Size = new System.Drawing.Size(67, 13);
            this.clientSecretLabel.TabIndex = 2;
            this.clientSecretLabel.Text = "Client Secret";
            // 
            // clientSecretTextBox
            // 
            this.clientSecretTextBox.Location = new System.Drawing.Point(12, 73);
            this.clientSecretTextBox.Name = "clientSecretTextBox";
            this.clientSecretTextBox.Size = new System.Drawing.Size(272, 20);
            this.clientSecretTextBox.TabIndex = 3;
            this.clientSecretTextBox.TextChanged += new System.EventHandler(this.clientSecretTextBox_TextChanged);
            // 
            // authorizeButton
            // 
            this.authorizeButton.Location = new System.Drawing.Point(12, 113);
            this.authorizeButton.Name = "authorizeButton";
            this.authorizeButton.Size = new System.Drawing.Size(75, 23);
            this.authorizeButton.TabIndex = 6;
            this.authorizeButton.Text = "Authorize";
            this.authorizeButton.UseVisualStyleBackColor = true;
            this.authorizeButton.Click += new System.EventHandler(this.authorizeButton_Click);
            // 
            // closeButton
            // 
            this.closeButton.Location = new System.Drawing.Point(211, 113);
            this.closeButton.Name = "closeButton";
            this.closeButton.Size = new System.Drawing.Size(75, 23);
            this.closeButton.TabIndex = 7;
            this.closeButton.Text = "Close";
            this.closeButton.UseVisualStyleBackColor = true;
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // ConfigurationWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(298, 151);
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.authorizeButton);
            this.Controls.Add(this.clientSecretTextBox);
            this.Controls.Add(this.clientSecretLabel);
            this.Controls.Add(this.clientIdTextBox);
            this.Controls.Add(this.clientIdLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigurationWindow";
            this.Text = "Spoty Portal Configuration";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label clientIdLabel;
        private System.Windows.Forms.TextBox clientIdTextBox;
        private System.Windows.Forms.Label clientSecretLabel;
        private System.Windows.Forms.TextBox clientSecretTextBox;
        private System.Windows.Forms.Button authorizeButton;
        private System.Windows.Forms.Button closeButton;
    }
}
