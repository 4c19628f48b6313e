using System.Windows.Input;
using Applications.Core;
using Xunit;

public class CommandTests
{
    [Fact]
    public void RelayCommand_RunsItsAction_AndAsksItsPredicate()
    {
        object received = null;
        ICommand command = new RelayCommand(p => received = p, p => p != null);

        Assert.False(command.CanExecute(null));
        Assert.True(command.CanExecute("row"));
        command.Execute("row");
        Assert.Equal("row", received);
    }

    [Fact]
    public void ParameterizedRelayCommand_UsesItsOverrideParameter_NotTheCallers()
    {
        string received = null;
        var command = new ParameterizedRelayCommand<string>(p => received = p, p => p == "set");

        Assert.False(command.CanExecute("set"));
        command.OverrideParameter = "set";
        Assert.True(command.CanExecute("other"));
        command.Execute("other");
        Assert.Equal("set", received);
    }
}
