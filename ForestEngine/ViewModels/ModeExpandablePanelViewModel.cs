/*
 * Same pattern as the general expandable panel, but tied to ModeExpandablePanelView: a title for
 * binding and a command that passes execution on to the view's Command.
 */
namespace ForestEngine.ViewModels;
using System.Windows;
using System.Windows.Controls;
using ForestEngine.Views;
using CymeRa.WpfTools;

/// <summary>
/// Представляет ViewModel для элемента развертывания панели режима.
/// </summary>
public class ModeExpandablePanelViewModel : BaseViewModel
{
    #region Private Data Members
    private CommandHandler _expandCommand;
    /// <summary>
    /// Starts as an empty string, so a binding shows nothing rather than null before the title is
    /// set.
    /// </summary>
    private string _title = string.Empty;
    #endregion Private Data Members

    #region Public

    #region Commands

    public CommandHandler ExpandCommand
    {
        get
        {
            return _expandCommand ?? (_expandCommand = new CommandHandler(p =>
            {
                // Only a ModeExpandablePanelView parameter is acted on; an ExpandablePanelView, or
                // null, yields null here and nothing runs.
                ModeExpandablePanelView expandablePanel = p as ModeExpandablePanelView;
                if (expandablePanel != null)
                {
                    if (expandablePanel.Command != null)
                    {
                        if (expandablePanel.Command.CanExecute(null))
                        {
                            expandablePanel.Command.Execute(null);
                        }
                    }
                }
            }));
        }
    }

    #endregion Commands
    #region Properties
    /// <summary>
    /// Заголовок.
    /// </summary>
    public string Title
    {
        get { return _title; }
        set
        {
            _title = value;
            OnPropertyChanged("Title");
        }
    }
    #endregion Properties
    #endregion Public
}
