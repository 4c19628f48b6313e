using System;
using System.Windows.Forms;

internal sealed partial class RegistrationForm2
{
    static RegistrationForm2()
    {
        _codeEntryHelper = new CodeEntryHelper();
    }

    public RegistrationForm2()
    {
        InitializeComponent();
    }

    private TextBox[] CodeParts => new[] { P1, P2, P3 };

    private void RegistrationForm2_Load(object sender, EventArgs e)
    {
        P1.Select();
    }

    private void P1_TextChanged(object sender, EventArgs e)
    {
        _codeEntryHelper.Advance(CodeParts, (TextBox)sender);
    }

    private void CodePart_KeyPress(object sender, KeyPressEventArgs e)
    {
        e.Handled = !_codeEntryHelper.Accepts(e.KeyChar);
    }

    private void CodePart_KeyDown(object sender, KeyEventArgs e)
    {
        _codeEntryHelper.StepBack(CodeParts, (TextBox)sender, e.KeyCode);
    }

    /// <summary>
    /// The code that the user reads out is shown again, with the device it belongs to.
    /// </summary>
    private void RegCode_TextChanged(object sender, EventArgs e)
    {
        RegCode2.Text = RegCode.Text + " " + DeviceSerialNumber.Text;
    }

    private void DeviceSerialNumber_TextChanged(object sender, EventArgs e)
    {
        RegCode_TextChanged(sender, e);
    }

    private void headerControl_Click(object sender, EventArgs e)
    {
        CancelButton_Click(sender, e);
    }

    private void CancelButton_Click(object sender, EventArgs e)
    {
        DialogResult = DialogResult.Cancel;
        Close();
    }
}
