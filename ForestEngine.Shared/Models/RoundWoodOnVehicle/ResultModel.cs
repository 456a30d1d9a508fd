/*
 * Bundles observable collections of stacks and rails with the list of manual actions. Each
 * property setter raises PropertyChanged with its own name when a whole collection is replaced.
 * Changes inside an ObservableCollection raise that collection's CollectionChanged instead. Clone
 * builds new collections, clones each stack and rail into them and clones the manual actions, so
 * the copy shares no items with the source.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ForestEngine.Shared.Models.RoundWoodOnVehicle;

public class ResultModel : INotifyPropertyChanged, ICloneable
{
    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler? PropertyChanged;

    public void OnPropertyChanged([CallerMemberName] string name = "")
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    #endregion INotifyPropertyChanged Members

    private ObservableCollection<StackModel> _stacks;
    private ObservableCollection<RailModel> _rails;
    private ManualActions _manualActions;

    public ObservableCollection<StackModel> Stacks
    {
        get => _stacks;
        set { _stacks = value; OnPropertyChanged(); }
    }

    public ObservableCollection<RailModel> Rails
    {
        get => _rails;
        set { _rails = value; OnPropertyChanged(); }
    }

    public ManualActions ManualActions
    {
        get => _manualActions;
        set { _manualActions = value; OnPropertyChanged(); }
    }

    public ResultModel()
    {
        _stacks = new ObservableCollection<StackModel>();
        _rails = new ObservableCollection<RailModel>();
        _manualActions = new ManualActions();
    }

    public object Clone()
    {
        // The copies are filled before assignment, so each setter on the new object runs once with
        // a complete collection.
        var stacks = new ObservableCollection<StackModel>();
        foreach (var stack in _stacks)
        {
            stacks.Add((StackModel)stack.Clone());
        }
        var rails = new ObservableCollection<RailModel>();
        foreach (var rail in _rails)
        {
            rails.Add((RailModel)rail.Clone());
        }

        return new ResultModel
        {
            Stacks = stacks,
            Rails = rails,
            ManualActions = (ManualActions)ManualActions.Clone()
        };
    }
}
