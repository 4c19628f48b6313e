using System.Windows.Forms;

/// <summary>
/// The registration forms' common frame: a header strip across the top of the form.
/// </summary>
internal class BaseForm : Form
{
    protected Label headerControl;

    public BaseForm()
    {
        headerControl = new Label { Dock = DockStyle.Top };
        Controls.Add(headerControl);
    }
}

/// <summary>
/// The base of the notice dialogs.
/// </summary>
internal class DialogBase : Form
{
}

/// <summary>
/// The maker's logo on the registration forms.
/// </summary>
internal class LogoPictureBox : PictureBox
{
}
