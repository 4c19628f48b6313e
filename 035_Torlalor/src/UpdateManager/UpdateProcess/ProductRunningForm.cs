/*
 * A dialog that tells the user a named product is still running and stays open until code or the
 * user dismisses it. A marquee progress bar shows ongoing activity. ProductRunningForm_FormClosing
 * cancels every close request, so both ways out, CloseDialog and the Cancel button, detach that
 * handler before calling Close. Pressing Cancel also raises
 * UpdateProcessCancelledFromProductRunningForm. Subscription to that event is serialized through
 * _lockObject.
 */
using System;
using System.Windows.Forms;
using Torlalor.UpdateManager.Localization;

namespace Torlalor.UpdateManager.UpdateProcess 
{
	/// <summary>
	/// Status Dialog
	/// The Form supports the following states:
	///		- Waiting for a product to close
	/// </summary>
	public class ProductRunningForm : Form 
	{
        #region ProductRunningForm - Public Events

        /// <summary>
        /// Product running form was canceled (required by UpdateProcess)
        /// </summary>
        public event EventHandler<System.ComponentModel.CancelEventArgs> UpdateProcessCancelledFromProductRunningForm
        {
            // Combining delegates is not atomic, so the lock stops two subscriptions made at the
            // same moment from losing one of them.
            add
            {
                lock (_lockObject)
                {
                    _updateProcessCancelledFromProductRunningForm += value;
                }
            }
            remove
            {
                lock (_lockObject)
                {
                    _updateProcessCancelledFromProductRunningForm -= value;
                }
            }
        }

        #endregion
        #region ProductRunningForm - Private members
        /// <summary>
        /// Backing delegate for the public event; it is null while nothing is subscribed.
        /// </summary>
        private EventHandler<System.ComponentModel.CancelEventArgs> _updateProcessCancelledFromProductRunningForm;
        /// <summary>
        /// Created in the constructor, so it exists before any caller can subscribe.
        /// </summary>
        private readonly object _lockObject;
        #endregion
        #region ProductRunningForm - Constructors



        /// <summary>
        /// Form Constructor
        /// </summary>
        /// <param name="productName">The running product name.</param> 
        public ProductRunningForm(string productName)
        {
            _lockObject = new object();
            InitializeComponent();

            Text = Strings.UpdateManagerTitle;

            // The product name fills the placeholder in each localized format string.
            lblProductIsRunning.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, Strings.ProductIsRunningText, productName);
            lblProductRunning.Text = string.Format(System.Globalization.CultureInfo.InvariantCulture, Strings.ProductRunningText, productName);
            btnCancel.Text =  Strings.Cancel;
        }


		#endregion

		#region ProductRunningForm - methods

        /// <summary>
        /// Closes the dialog
        /// </summary>
        public void CloseDialog()
        {
            // If this handler stayed attached, it would cancel the Close below and the dialog
            // would remain open.
            FormClosing -= ProductRunningForm_FormClosing;

            Close();
            DialogResult = DialogResult.OK;
        }

		#endregion

		#region ProductRunningForm - Event Handlers

        private void btnCancel_Click (object sender, EventArgs e)
        {
            System.ComponentModel.CancelEventArgs args = new System.ComponentModel.CancelEventArgs();
            // Cancel is set to true before raising, so subscribers receive a request to cancel the
            // update process.
            args.Cancel = true;

            // Detached for the same reason as in CloseDialog.
            FormClosing -= ProductRunningForm_FormClosing;
	        Close();

            // Raised only after the form has closed; with no subscriber, pressing Cancel just
            // closes the dialog.
            if (_updateProcessCancelledFromProductRunningForm != null)
                _updateProcessCancelledFromProductRunningForm(this,args);
        }

        /// <summary>
        /// prevent the user from closing this window with the [X] button - will only close using the cancel button
        /// </summary>
        void ProductRunningForm_FormClosing (object sender, FormClosingEventArgs e)
        {
            // This applies to every close request, including ones made in code.
            e.Cancel = true;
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
		/// Sets the layout, hides the control box, and attaches ProductRunningForm_FormClosing.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.lblProductIsRunning = new System.Windows.Forms.Label();
			this.lblProductRunning = new System.Windows.Forms.Label();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(192, 120);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 0;
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// lblProductIsRunning
			// 
			this.lblProductIsRunning.Location = new System.Drawing.Point(9, 9);
			this.lblProductIsRunning.Name = "lblProductIsRunning";
			this.lblProductIsRunning.Size = new System.Drawing.Size(438, 40);
			this.lblProductIsRunning.TabIndex = 1;
			// 
			// lblProductRunning
			// 
			this.lblProductRunning.Location = new System.Drawing.Point(9, 64);
			this.lblProductRunning.Name = "lblProductRunning";
			this.lblProductRunning.Size = new System.Drawing.Size(438, 24);
			this.lblProductRunning.TabIndex = 2;
			// 
			// progressBar
			// 
			this.progressBar.Location = new System.Drawing.Point(12, 91);
			this.progressBar.MarqueeAnimationSpeed = 50;
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(435, 23);
			this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Marquee;
			this.progressBar.TabIndex = 3;
			// 
			// ProductRunningForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(459, 147);
			this.ControlBox = false;
			this.Controls.Add(this.progressBar);
			this.Controls.Add(this.lblProductRunning);
			this.Controls.Add(this.lblProductIsRunning);
			this.Controls.Add(this.btnCancel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ProductRunningForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProductRunningForm_FormClosing);
			this.ResumeLayout(false);
		}

		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Label lblProductIsRunning;
		private System.Windows.Forms.Label lblProductRunning;
		private System.Windows.Forms.ProgressBar progressBar;

		#endregion

		
	}
}
