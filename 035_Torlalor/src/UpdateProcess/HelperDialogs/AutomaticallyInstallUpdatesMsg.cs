/*
 * A topmost dialog that tells the user that updates for an application will be installed
 * automatically, and lets them choose a reminder delay. The constructor fills the delay combo box
 * from the keys of DelayOptionsDict. The caller then calls UpdateMessage to set the texts and
 * shows the dialog. Afterwards the caller reads ExitState, SelectedDelay and applicationStatus.
 * Clicking the link sets Remind plus the chosen delay. The Cancel button sets Cancel and marks
 * applicationStatus true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Torlalor.UpdateManager;
using Torlalor.UpdateManager.Localization;
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateProcess;
using Torlalor.UpdateManager.Model;
using System.Drawing;

namespace Torlalor.UpdateProcess.HelperDialogs
{
    /// <summary>
    /// Message box for the selecting the time that the remind me later dialog should display
    /// </summary>
    public class AutomaticallyInstallUpdatesMsg : Form
    {

        #region UpdateManagerReminderDialog - Constructors


        /// <summary>
        /// Form Constructor
        /// </summary>
        public AutomaticallyInstallUpdatesMsg()
        {
            // Must run first, because the following lines use controls that it creates.
            InitializeComponent();

            ControlBox = false; // Close button is disabled

            // This default is the value SelectedDelay keeps if the dialog closes without the link
            // being clicked.
            SelectedDelay = TimeSpan.FromMinutes(30); // This is needed just if the Dialog is closed from outside and no option is selected
            cbRemindMeLaterSelector.Items.Clear();
            // The displayed texts are the dictionary keys themselves, so lnkListDelay_LinkClicked
            // can use the combo box text to look up the TimeSpan.
            foreach (string option in DelayOptionsDict.Keys)
                cbRemindMeLaterSelector.Items.Add(option);
            cbRemindMeLaterSelector.SelectedIndex = 0;
            // Creates a bold copy of the label's current font, keeping its family and size.
            lblCannotInstallCaption.Font = new Font(lblCannotInstallCaption.Font, FontStyle.Bold);
        }


        #endregion

        #region UpdateManagerReminderDialog - Properties

         /// <summary>
         /// Starts out false; it becomes true only in btnRetryCancel_Click, and
         /// getApplicationStatus returns it.
         /// </summary>
         public bool applicationStatus;

        /// <summary>
        /// Gets or sets the exit state of the dialog
        /// </summary>
         public ReminderDialogExitState ExitState { get; set; }

        /// <summary>
        /// Gets or sets the selected delay
        /// </summary>
        public TimeSpan SelectedDelay { get; private set; }
        private static Dictionary<string, TimeSpan> _delayOptionsDict;
        /// <summary>
        /// Built on first access and shared by all instances. Each key is a number followed by a
        /// localized unit, for example 30 concatenated with Strings.Minutes. The keys keep the
        /// Strings values from that first access.
        /// </summary>
        private static Dictionary<string, TimeSpan> DelayOptionsDict => _delayOptionsDict ?? (_delayOptionsDict = new Dictionary<string, TimeSpan>
        {
            {30 + Strings.Minutes, TimeSpan.FromMinutes(30)},
            {1 + Strings.Hour, TimeSpan.FromHours(1)},
            {2 + Strings.Hours, TimeSpan.FromHours(2)},
            {1 + Strings.Day, TimeSpan.FromDays(1)},
        });
        /// <summary>
        /// Records a cancellation before closing: applicationStatus is set true, ExitState is
        /// Cancel and DialogResult is Cancel.
        /// </summary>
        private void btnRetryCancel_Click(object sender, EventArgs e)
        {
            applicationStatus = true;
            ExitState = ReminderDialogExitState.Cancel;
            DialogResult = DialogResult.Cancel;
            Close();
        }


        #endregion

        #region UpdateManagerReminderDialog - Methods
        /// <summary>
        /// The application name and remaining time fill the localized message. The caption shows
        /// the delayed-attempt count that the update scheduler provides through RemotingProvider.
        /// </summary>
        public void UpdateMessage(string availableUpdatesApplication, string _RemainingTime)
        {
            int maxopenAttempts = 3;
            lblMessage.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, Strings.AutomaticallyInstallUpdatesMessage, availableUpdatesApplication, _RemainingTime.ToString());
            maxopenAttempts = RemotingProvider.GetProvider<IUpdateScheduler>().AppRunningDelayedAttempts;
            // Unlike the main message, this caption is fixed English text and does not come from
            // Strings.
            lblCannotInstallCaption.Text = "Automatic update will not be downloaded and installed as the application is open." + System.Environment.NewLine + "Please note that automatic updates will be skipped if the application is open for " + maxopenAttempts + " hours.";
        }
        public bool getApplicationStatus()
        {
            return applicationStatus;
        }

        /// <summary>
        /// The combo box is a DropDownList, so its Text is always one of the dictionary keys. This
        /// path closes without setting DialogResult.
        /// </summary>
        private void lnkListDelay_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExitState = ReminderDialogExitState.Remind;
            SelectedDelay = DelayOptionsDict[cbRemindMeLaterSelector.Text];
            Close();
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The Cancel button is created hidden but is still assigned as the form's CancelButton.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnRetryCancel = new System.Windows.Forms.Button();
            this.lblMessage = new System.Windows.Forms.Label();
            this.pbIconImage = new System.Windows.Forms.PictureBox();
            this.pnlRemindMe = new System.Windows.Forms.Panel();
            this.cbRemindMeLaterSelector = new System.Windows.Forms.ComboBox();
            this.lnkListDelay = new System.Windows.Forms.LinkLabel();
            this.pnlCannotInstallWarning = new System.Windows.Forms.Panel();
            this.lblCannotInstallCaption = new System.Windows.Forms.Label();
            this.lblCannotInstallError = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pbIconImage)).BeginInit();
            this.pnlRemindMe.SuspendLayout();
            this.pnlCannotInstallWarning.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnRetryCancel
            // 
            this.btnRetryCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnRetryCancel.Location = new System.Drawing.Point(60, 179);
            this.btnRetryCancel.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.btnRetryCancel.Name = "btnRetryCancel";
            this.btnRetryCancel.Size = new System.Drawing.Size(89, 28);
            this.btnRetryCancel.TabIndex = 0;
            this.btnRetryCancel.Text = "Cancel";
            this.btnRetryCancel.UseVisualStyleBackColor = true;
            this.btnRetryCancel.Visible = false;
            this.btnRetryCancel.Click += new System.EventHandler(this.btnRetryCancel_Click);
            // 
            // lblMessage
            // 
            this.lblMessage.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblMessage.Location = new System.Drawing.Point(57, 11);
            this.lblMessage.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(516, 133);
            this.lblMessage.TabIndex = 1;
            this.lblMessage.Text = "{0} available updates for {1} can be downloaded and installed next time you close them.";
            // 
            // pbIconImage
            // 
            this.pbIconImage.Image = global::Torlalor.UpdateManager.UpdateProcess.Properties.Resources.MsgInfoIcon;
            this.pbIconImage.Location = new System.Drawing.Point(11, 66);
            this.pbIconImage.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pbIconImage.Name = "pbIconImage";
            this.pbIconImage.Size = new System.Drawing.Size(45, 41);
            this.pbIconImage.TabIndex = 2;
            this.pbIconImage.TabStop = false;
            // 
            // pnlRemindMe
            // 
            this.pnlRemindMe.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right));
            this.pnlRemindMe.BackColor = System.Drawing.Color.Transparent;
            this.pnlRemindMe.Controls.Add(this.cbRemindMeLaterSelector);
            this.pnlRemindMe.Controls.Add(this.lnkListDelay);
            this.pnlRemindMe.Location = new System.Drawing.Point(60, 148);
            this.pnlRemindMe.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.pnlRemindMe.Name = "pnlRemindMe";
            this.pnlRemindMe.Size = new System.Drawing.Size(309, 43);
            this.pnlRemindMe.TabIndex = 6;
            // 
            // cbRemindMeLaterSelector
            // 
            this.cbRemindMeLaterSelector.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cbRemindMeLaterSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRemindMeLaterSelector.FormattingEnabled = true;
            this.cbRemindMeLaterSelector.Location = new System.Drawing.Point(110, 12);
            this.cbRemindMeLaterSelector.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.cbRemindMeLaterSelector.Name = "cbRemindMeLaterSelector";
            this.cbRemindMeLaterSelector.Size = new System.Drawing.Size(134, 24);
            this.cbRemindMeLaterSelector.TabIndex = 1;
            // 
            // lnkListDelay
            // 
            this.lnkListDelay.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lnkListDelay.Location = new System.Drawing.Point(4, 10);
            this.lnkListDelay.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lnkListDelay.Name = "lnkListDelay";
            this.lnkListDelay.Size = new System.Drawing.Size(98, 24);
            this.lnkListDelay.TabIndex = 0;
            this.lnkListDelay.TabStop = true;
            this.lnkListDelay.Text = "Remind me in: ";
            this.lnkListDelay.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lnkListDelay.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkListDelay_LinkClicked);
            // 
            // pnlCannotInstallWarning
            // 
            this.pnlCannotInstallWarning.Controls.Add(this.lblCannotInstallCaption);
            this.pnlCannotInstallWarning.Controls.Add(this.lblCannotInstallError);
            this.pnlCannotInstallWarning.Location = new System.Drawing.Point(29, 223);
            this.pnlCannotInstallWarning.Name = "pnlCannotInstallWarning";
            this.pnlCannotInstallWarning.Size = new System.Drawing.Size(544, 46);
            this.pnlCannotInstallWarning.TabIndex = 7;
            // 
            // lblCannotInstallCaption
            // 
            this.lblCannotInstallCaption.AutoSize = true;
            this.lblCannotInstallCaption.Location = new System.Drawing.Point(3, 0);
            this.lblCannotInstallCaption.Name = "lblCannotInstallCaption";
            this.lblCannotInstallCaption.Size = new System.Drawing.Size(130, 17);
            this.lblCannotInstallCaption.TabIndex = 1;
            this.lblCannotInstallCaption.Text = "Cannot be installed";
            // 
            // lblCannotInstallError
            // 
            this.lblCannotInstallError.Location = new System.Drawing.Point(0, 0);
            this.lblCannotInstallError.Name = "lblCannotInstallError";
            this.lblCannotInstallError.Size = new System.Drawing.Size(100, 23);
            this.lblCannotInstallError.TabIndex = 2;
            // 
            // AutomaticallyInstallUpdatesMsg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnRetryCancel;
            this.ClientSize = new System.Drawing.Size(600, 290);
            this.Controls.Add(this.pnlCannotInstallWarning);
            this.Controls.Add(this.pnlRemindMe);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pbIconImage);
            this.Controls.Add(this.btnRetryCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AutomaticallyInstallUpdatesMsg";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Update Manager";
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pbIconImage)).EndInit();
            this.pnlRemindMe.ResumeLayout(false);
            this.pnlCannotInstallWarning.ResumeLayout(false);
            this.pnlCannotInstallWarning.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnRetryCancel;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.PictureBox pbIconImage;
        private System.Windows.Forms.Panel pnlRemindMe;
        private System.Windows.Forms.ComboBox cbRemindMeLaterSelector;
        private System.Windows.Forms.LinkLabel lnkListDelay;
        private System.Windows.Forms.Panel pnlCannotInstallWarning;
        private System.Windows.Forms.Label lblCannotInstallError;
        private System.Windows.Forms.Label lblCannotInstallCaption;

        #endregion
    }
}
