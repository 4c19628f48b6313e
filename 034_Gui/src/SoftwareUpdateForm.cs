/*
 * Declares a software update window that exposes disconnect, cancel and start-update events
 * through the update view interface.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Dorvodor.Registration.Api;

internal sealed partial class SoftwareUpdateForm : Form, ISoftwareUpdateView
{
		public event EventHandler DisconnectEventsEvent, CancelEvent, StartUpdateEvent;

		string keyFile1Path, keyFile2Path;
        IContainer components = null;
        Button updateManifest;
        ProgressBar duringUpdateBar;
        Button updateContent;
        Label totalPctLabel;
        Button upateOkButton;
        Button updateCancelButton;

        /// <summary>
        /// Carries update availability, a message and the owning form.
        /// </summary>
        internal sealed class UpdateContext
        {
            public bool IsAvailable;
            public SoftwareUpdateForm OwnerForm;
            public string Message;
        }
}
