/*
 * View model for the About window: it exposes four command handlers for binding to the window's
 * close action and to its loaded, rendered and closing events. Each handler is built on the first
 * read of its property and cached in its backing field, so every binding reads the same instance.
 */
namespace ForestEngine.ViewModels;
using CymeRa.WpfTools;

public class AboutViewModel : BaseViewModel
{
    #region Private Data Members
    private CommandHandler _windowCloseCommand;
    private CommandHandler _windowLoadedEvent;
    private CommandHandler _windowRenderedEvent;
    private CommandHandler _windowClosingEvent;
    #endregion Private Data Members

    #region Public

    #region Commands

    public CommandHandler WindowCloseCommand
    {
        get
        {
            // The ?? with assignment creates the handler once, and later reads return the cached
            // field rather than a new CommandHandler.
            return _windowCloseCommand ?? (_windowCloseCommand = new CommandHandler(p =>
            {
            }));
        }
    }

    /// <summary>
    /// Occurs when WindowLoadedEvent is executed.
    /// </summary>
    public CommandHandler WindowLoadedEvent
    {
        get
        {
            return _windowLoadedEvent ?? (_windowLoadedEvent = new CommandHandler(p =>
            {
            }));
        }
    }

    /// <summary>
    /// Occurs when WindowRenderedEvent is executed.
    /// </summary>
    public CommandHandler WindowRenderedEvent
    {
        get
        {
            return _windowRenderedEvent ?? (_windowRenderedEvent = new CommandHandler(p =>
            {
            }));
        }
    }

    /// <summary>
    /// Occurs when WindowClosingEvent is executed.
    /// </summary>
    public CommandHandler WindowClosingEvent
    {
        get
        {
            return _windowClosingEvent ?? (_windowClosingEvent = new CommandHandler(p =>
            {
            }));
        }
    }

    #endregion Commands
    #endregion Public
}
