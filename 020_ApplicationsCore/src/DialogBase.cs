/*
 * Wraps a dialog window of type T that is created on demand and closed when a result arrives. The
 * constructor subscribes to the context's ResultSet. When the context reports a result, Result is
 * set, which forwards ResultSet with the context's options and closes the window. Show opens a
 * modeless window or activates the existing one. ShowDialog blocks and then returns whatever
 * Result holds. Creation, activation and closing all go through TryInvokeActiveDispatcher, and
 * isViewCreated records whether a window is open.
 */
using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class DialogBase<T> : ObservableObject, IDialog
        where T : IDialogView, new()
    {
        DialogResult result;
        public DialogResult Result
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => result;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                SetPropertyValue(ref result, value);

                // Without a context, the options fall back to Ok.
                var resultOptions = dialogContext?.ResultOptions ?? ResultSelectionOptions.Ok;

                ResultSet(this, new DialogResultEventArgs(resultOptions, value));

                // Setting Result always closes the view, so a result from the context both reports
                // the outcome and ends the dialog.
                Close();
            }
        }

        public Type PresenterType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => typeof(T);
        }

        public event EventHandler<DialogResultEventArgs> ResultSet = delegate { };

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // The view reference is kept after closing; clearing isViewCreated makes the next Show
            // or ShowDialog build a fresh window.
            if (null != view)
            {
                TryInvokeActiveDispatcher(() => 
                {
                    view.Close();
                });

                isViewCreated = false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPreviewShow(T dialog, IDialogContext context)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Show()
        {
            if (!isViewCreated)
            {
                // Closes any window left from an earlier show before building a new one.
                Close();

                #region showing dialog

                TryInvokeActiveDispatcher(() =>
                {
                    view = new T();

                    // The context becomes the view's data context, so the window binds directly to
                    // it.
                    view.DataContext = dialogContext;

                    OnPreviewShow(view, dialogContext);

                    isViewCreated = true;

                    view.Show();
                });

                #endregion
            }
            else if (null != view)
            {
                TryInvokeActiveDispatcher(() =>
                {
                    view.Activate();
                });
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPreviewShowDialog(T dialog, IDialogContext context)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DialogResult ShowDialog()
        {
            var retval = DialogResult.Unknown;

            if (!isViewCreated)
            {
                Close();

                #region showing dialog

                TryInvokeActiveDispatcher(() =>
                {
                    view = new T();

                    view.DataContext = dialogContext;

                    OnPreviewShowDialog(view, dialogContext);

                    isViewCreated = true;

                    view.ShowDialog();

                    // ShowDialog returns only once the window has closed, so the flag is cleared
                    // here.
                    isViewCreated = false;
                });

                #endregion

                // Result holds the last value set, for example by the context while the modal
                // window was open. If a view is already open, the method skips all this and
                // returns Unknown.
                retval = Result;
            }

            return retval;
        }

        bool isViewCreated;

        T view;

        readonly IDialogContext dialogContext;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public DialogBase(IDialogContext dialogContext)
        {
            this.dialogContext = dialogContext;

            if (null != this.dialogContext)
            {
                // With a null context no subscription is made, and results come only from setting
                // Result directly.
                this.dialogContext.ResultSet += OnIDialogContext_ResultSet;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnIDialogContext_ResultSet(object o, DialogResultEventArgs s) => Result = s.Result;
    }
}
