using System.Windows.Controls;
using EvsaNia.ViewModels;
using Applications.Core.ViewModels;

namespace EvsaNia.Views
{
    /// <summary>
    /// Code behind logic for datagrid multicolumn
    /// </summary>
    public partial class ExportImagesProgressView : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ExportImagesProgressView"/> class.
        /// </summary>
        public ExportImagesProgressView()
        {
            InitializeComponent();
        }
    }
}
