namespace Applications.Core
{
    /// <summary>
    /// A window that shows a dialog context; DialogBase creates one per showing and binds it to the
    /// context through DataContext.
    /// </summary>
    public interface IDialogView
    {
        object DataContext { get; set; }

        bool Activate();

        void Close();

        void Hide();

        void Show();

        bool? ShowDialog();
    }
}
