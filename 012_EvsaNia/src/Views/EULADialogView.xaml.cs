using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EvsaNia.ViewModels;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for EULADialogView.xaml: shows the context's RTF message and tells the
    /// context once the user has scrolled to its end.
    /// </summary>
    public partial class EULADialogView : UserControl
    {
        public EULADialogView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (DataContext is EULADialogContext context && !string.IsNullOrEmpty(context.Message))
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(context.Message)))
                {
                    new TextRange(EulaText.Document.ContentStart, EulaText.Document.ContentEnd).Load(stream, DataFormats.Rtf);
                }
            }
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (DataContext is EULADialogContext context && e.VerticalOffset + e.ViewportHeight >= e.ExtentHeight)
            {
                context.HasAllContentViewed = true;
            }
        }
    }
}
