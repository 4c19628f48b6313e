/*
 * Event data that pairs the dialog result with the result options active when it was set, and both
 * values are fixed by the constructor. DialogContext creates one for each accepted result.
 */
using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class DialogResultEventArgs : EventArgs
    { 
        public DialogResult Result { get; private set; }

        public ResultSelectionOptions SelectedResultOptions  { get; private set; }



        [MethodImpl(MethodImplOptions.NoInlining)]
        public DialogResultEventArgs(ResultSelectionOptions options, DialogResult result)
        {
            this.SelectedResultOptions = options;
            this.Result = result;
        }
    }
}
