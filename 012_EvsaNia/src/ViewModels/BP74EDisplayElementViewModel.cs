using Applications.Core;
using Common.Models;
using System.Windows;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents the container base class for BP74E feature view model
    /// </summary>
    public class BP74EDisplayElementViewModel : DisplayElementViewModel
    {

        /// <summary>
        /// Initializes an instance of BP74EDisplayElementViewModel
        /// </summary>
        public BP74EDisplayElementViewModel() : base()
        {
            // Derived constructors overwrite this with their own type name.
            ViewModelType = nameof(BP74EDisplayElementViewModel);

        }
    }
}
