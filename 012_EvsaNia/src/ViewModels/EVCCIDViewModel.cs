/*
 * Wraps an EVCCIDInput for the view and re-exposes its send-to-controller command as a new
 * RelayCommand built from that command's Execute and CanExecute.
 */
using Applications.Core;
using CCU1Services.Services.DTSF;
using Common.Models;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels;

public class EVCCIDViewModel : SystemFeatureViewModel
{
    public EVCCIDViewModel(EVCCIDInput data)
    {
        Data = data;
        SendToControllerCommand = new RelayCommand(data.SendToControllerCommand.Execute, data.SendToControllerCommand.CanExecute);
    }

    public EVCCIDInput Data { get; private set; }
    public ICommand SendToControllerCommand { get; private set; }
}
