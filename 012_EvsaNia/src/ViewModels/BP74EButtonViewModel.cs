using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Pairs a BP74EArrayButtonItem with the command shown for it.
    /// </summary>
    public class BP74EButtonViewModel : BP74EDisplayElementViewModel
    {
        private string _className = "BP74EButtonViewModel";

        public BP74EArrayButtonItem Data { get; private set; }

        public ICommand Command { get; private set; }
    }
}
