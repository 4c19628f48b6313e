using System;
using System.Windows.Forms;
using Dorvodor.Registration.Api;

internal sealed partial class RegistrationForm
{
    public RegistrationForm()
    {
        InitializeComponent();
    }

    private void CdKey_Changed(object sender, EventArgs e)
    {
        registerBtn.Enabled = cdKey1.TextLength > 0 && cdKey2.TextLength > 0;
    }

    /// <summary>
    /// Registers the key that is typed in, or releases the licence from the deactivate link; the
    /// licensing API's answer is shown under the key.
    /// </summary>
    private void Register_Click(object sender, EventArgs e)
    {
        RegistrationAccess.RegistrationResult result = sender == deactLink
            ? RegistrationAccess.Deactivate()
            : RegistrationAccess.Register(cdKey1.Text + cdKey2.Text);
        label4.Text = result.Message;
        if (result.Success)
        {
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    /// <summary>
    /// A code from a previous version is entered part by part in the code form.
    /// </summary>
    private void PrevVersion_Click(object sender, EventArgs e)
    {
        using (RegistrationForm2 form = new RegistrationForm2())
            form.ShowDialog(this);
    }

    private void CopyBtn_Click(object sender, EventArgs e)
    {
        Clipboard.SetText(cdKey3.Text);
    }

    private void CopyBtn_MouseEnter(object sender, EventArgs e)
    {
        copyBtn.FlatAppearance.BorderSize = 1;
    }

    private void CopyBtn_MouseLeave(object sender, EventArgs e)
    {
        copyBtn.FlatAppearance.BorderSize = 0;
    }
}
