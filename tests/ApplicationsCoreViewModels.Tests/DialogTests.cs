using System.Collections.Generic;
using Applications.Core;
using Applications.Core.ViewModels;
using Xunit;

// The view-model side of the dialog path: DialogService -> DialogBase<view> -> caller. The WPF
// DialogShell does not load under Mono, so a view plays it: it shows the context it is bound to and
// answers the way a click on its Yes button does.
public class DialogTests
{
    class AnsweringView : IDialogView
    {
        public readonly List<string> Calls = new List<string>();
        public object DataContext { get; set; }
        public bool Activate() { Calls.Add("Activate"); return true; }
        public void Close() => Calls.Add("Close");
        public void Hide() { }
        public void Show() => Calls.Add("Show");
        public bool? ShowDialog()
        {
            Calls.Add("ShowDialog");
            ((IDialogContext)DataContext).Result = DialogResult.Yes;
            return true;
        }
    }

    class ViewDialog : DialogBase<AnsweringView>
    {
        public AnsweringView View;
        public ViewDialog(IDialogContext context) : base(context) { }
        protected override void OnPreviewShowDialog(AnsweringView dialog, IDialogContext context) => View = dialog;
        protected override void OnPreviewShow(AnsweringView dialog, IDialogContext context) => View = dialog;
    }

    // The user shuts the modal window with its own close button, so no answer is set.
    class ClosedWindow : AnsweringView, IDialogView
    {
        public new bool? ShowDialog() => false;
    }

    class ClosedWindowDialog : DialogBase<ClosedWindow>
    {
        public int Shown;
        public ClosedWindowDialog(IDialogContext context) : base(context) { }
        protected override void OnPreviewShowDialog(ClosedWindow dialog, IDialogContext context) => Shown++;
    }

    class ViewDialogService : DialogService
    {
        protected override IDialog OnCreateDialog(IDialogContext dialogContext) => new ViewDialog(dialogContext);
    }

    [Fact]
    public void ContextHandedToTheService_OpensInTheView_AndReturnsTheAnswerToTheCaller()
    {
        var context = new DialogContext("Continue?", MessageType.Question, ResultSelectionOptions.YesNo);
        var dialog = (ViewDialog)new ViewDialogService().CreateDialog(context);
        var reported = new List<DialogResult>();
        dialog.ResultSet += (s, e) => reported.Add(e.Result);

        Assert.Equal(DialogResult.Yes, dialog.ShowDialog());

        Assert.Same(context, dialog.View.DataContext);
        Assert.Equal(DialogResult.Yes, Assert.Single(reported));
        Assert.Equal(new[] { "ShowDialog", "Close" }, dialog.View.Calls);
    }

    [Fact]
    public void ModelessDialog_IsActivatedWhenShownAgain_AndClosesWhenTheContextGetsItsResult()
    {
        var context = new DialogContext("Working", MessageType.Information, ResultSelectionOptions.OK);
        var dialog = new ViewDialog(context);

        dialog.Show();
        dialog.Show();
        context.Result = DialogResult.OK;

        Assert.Equal(DialogResult.OK, dialog.Result);
        Assert.Equal(new[] { "Show", "Activate", "Close" }, dialog.View.Calls);
    }

    [Fact]
    public void ModalDialogClosedWithoutAnAnswer_OpensAgainWhenShownAgain()
    {
        var dialog = new ClosedWindowDialog(new DialogContext("Continue?", MessageType.Question, ResultSelectionOptions.YesNo));

        dialog.ShowDialog();
        dialog.ShowDialog();

        Assert.Equal(2, dialog.Shown);
    }
}
