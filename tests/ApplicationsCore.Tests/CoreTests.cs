using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Applications.Core;
using Xunit;

public class CoreTests
{
    private class Probe { }

    [Fact]
    public void ServiceLocatorRegistersByTypeAndKeyAndRaisesChanges()
    {
        var locator = ApplicationContext.ServiceLocator;
        var changes = new List<ServiceChangedEventArgs>();
        EventHandler<ServiceChangedEventArgs> handler = (s, e) => changes.Add(e);
        locator.ServiceChanged += handler;
        var first = new Probe();
        var second = new Probe();
        locator.Register("a", first);
        locator.Register("a", second);
        locator.ServiceChanged -= handler;

        Assert.Same(second, locator.GetInstance<Probe>("a"));
        Assert.Null(locator.GetInstance<Probe>());
        Assert.Equal(new[] { ServiceChangeType.Added, ServiceChangeType.Updated }, new[] { changes[0].ChangeType, changes[1].ChangeType });
        Assert.Same(first, changes[1].OldService);
        Assert.Same(second, changes[1].NewService);
    }

    private class Listener : ObservableObject
    {
        public int Changes;
        protected override void OnServiceLocatorServiceChanged(object sender, ServiceChangedEventArgs eventArgs) => this.Changes++;
    }

    // A data object that nobody holds any more is collected (the locator's change event held every one for good),
    // and one still held hears each service change.
    [Fact]
    public void DataObjectsAreNotHeldByTheServiceLocatorButStillHearItsChanges()
    {
        WeakReference dropped = null;
        var creator = new Thread(() => dropped = new WeakReference(new ObservableObject()));
        creator.Start();
        creator.Join();
        var listener = new Listener();
        ApplicationContext.ServiceLocator.Register("listener", new Probe());
        Assert.Equal(1, listener.Changes);

        for (var until = DateTime.Now.AddSeconds(5); dropped.IsAlive && DateTime.Now < until; GC.WaitForPendingFinalizers())
            GC.Collect();
        Assert.False(dropped.IsAlive);
    }

    [Fact]
    public void ConsoleDialogFromLocatorPromptsUntilAListedAnswerAndEchoesMessages()
    {
        var service = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();
        var context = new DialogContext("Proceed?", MessageType.None, ResultSelectionOptions.YesNo);
        var output = new StringWriter();
        TextWriter oldOut = Console.Out;
        TextReader oldIn = Console.In;
        Console.SetOut(output);
        Console.SetIn(new StringReader("maybe\nNo\n"));
        try
        {
            Assert.IsType<ConsoleDialogService>(service);
            var dialog = service.CreateDialog(context);
            // The typed answer comes back to the caller, not the default (Yes).
            Assert.Equal(DialogResult.No, dialog.ShowDialog());
            dialog.Show();
            context.Message = "Saved";
            dialog.Close();
            context.Message = "Unseen";
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
        }

        Assert.Equal(DialogResult.No, context.Result);
        Assert.Contains("Saved", output.ToString());
        Assert.DoesNotContain("Unseen", output.ToString());
        string prompt = "Proceed? ([yes]/no)";
        Assert.Equal(2, output.ToString().Split(new[] { prompt }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void ConsoleDialogPromptsAgainWhenOnlyPartOfAnAnswerIsTyped()
    {
        var context = new DialogContext("Proceed?", MessageType.None, ResultSelectionOptions.YesNo);
        TextWriter oldOut = Console.Out;
        TextReader oldIn = Console.In;
        Console.SetOut(new StringWriter());
        Console.SetIn(new StringReader("n\nno\n"));
        try
        {
            // "n" is not an answer: the prompt repeats instead of taking the default (Yes).
            Assert.Equal(DialogResult.No, new ConsoleDialog(context).ShowDialog());
        }
        finally
        {
            Console.SetOut(oldOut);
            Console.SetIn(oldIn);
        }
    }
}
