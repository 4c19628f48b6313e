/*
 * Builds child view models for the items of one array row. CheckBox items become
 * BP74ECheckBoxViewModel and Button items become BP74EButtonViewModel, each keeping the item's own
 * DisplayOrder, and any other item type is skipped. The children are exposed through a read-only
 * wrapper over a private collection.
 */
namespace EvsaNia.ViewModels
{
  using Applications.Core;
  using Applications.Core.DataModel;
  using global::Common;
  using global::Common.Models;
  using BraviMex.Models;
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Windows.Controls;

  public class BP74EArrayViewModel : BP74EDisplayElementViewModel
  {
    private string _className = "BP74EArrayViewModel";
    private ObservableCollection<BP74EDisplayElementViewModel> _items = new ObservableCollection<BP74EDisplayElementViewModel>();

    public BP74EFeatureArrayRow Data { get; private set; }

    public ReadOnlyObservableCollection<BP74EDisplayElementViewModel> Items { get; private set; }

    
    public BP74EArrayViewModel(BP74EFeatureArrayRow arrayRow, int displayOrder = 0)
    {
      ViewModelType = "BP74EArrayViewModel";

      if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
      {
        List<Argument> Arguments = new List<Argument>()
        {
          new Argument () { Name = "arrayRow", Value = arrayRow, Type = "BP74EFeatureArrayRow" },
          new Argument () { Name = "displayOrder", Value = displayOrder, Type = "int" },
        };

        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, ViewModelType, Arguments));
      }


      // The wrapper reflects later changes to _items but gives consumers no way to add or remove
      // items.
      Items = new ReadOnlyObservableCollection<BP74EDisplayElementViewModel>(_items);

      DisplayOrder = displayOrder;

      Data = arrayRow;

      // A null arrayRow leaves Items empty.
      if (Data != null)
      {
        foreach (var item in Data.Items)
        {
          switch (item.Type)
          {
            case ArrayItemType.CheckBox:
              _items.Add(new BP74ECheckBoxViewModel(item as BP74EArrayCheckBoxItem, item.DisplayOrder));
              break;

            case ArrayItemType.Button:
              _items.Add(new BP74EButtonViewModel(item as BP74EArrayButtonItem, item.DisplayOrder));
              break;
          }
        }
      }


      MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, ViewModelType));
    }
  }
}
