/*
 * Progress state for a bound progress bar: a maximum, a current value and a status text, each
 * raising PropertyChanged when set. Reset sets the maximum, which zeroes the value; Increment
 * updates the text and then steps the value by one.
 */
namespace ForestEngine.ViewModels;
using CymeRa.WpfTools;

public class ProgressViewModel : BaseViewModel
{
    #region Private Data Members
    private string _progressText = string.Empty;
    private int _progressMax;
    private int _progressValue;

    #endregion Private Data Members

    #region Public

    #region Properties

    public string ProgressText
    {
        get { return _progressText; }
        set
        {
            _progressText = value; OnPropertyChanged("ProgressText");
        }
    }

    public int ProgressMax
    {
        get { return _progressMax; }
        set
        {
            _progressMax = value; OnPropertyChanged("ProgressMax"); ProgressValue = 0;
        }
    }

    public int ProgressValue
    {
        get { return _progressValue; }
        set
        {
            _progressValue = value; OnPropertyChanged("ProgressValue");
        }
    }

    #endregion Properties

    public void Reset(int capacity)
    {
        ProgressMax = capacity;
    }

    public void Increment(string progressText)
    {
        ProgressText = progressText;
        // No upper bound is enforced: after Reset(3), a fourth Increment makes the value 4.
        ProgressValue++;
    }
    #endregion Public
}
