/*
 * Manages a busy overlay through a nesting counter. Each Begin call increments it and shows the
 * overlay. The End calls decrement it to a floor of zero and hide the overlay at zero. The Reset
 * and Hide methods zero it outright. Only a Begin made while the counter is zero sets the style
 * and, for Spinner1, a starting progress value. These paths also add or remove an input whitelist
 * entry keyed by a string-table value, and progress can be queued through the event dispatcher.
 */
using Talmero.App;
using Talmero.App.Logic;
using Talmero.Core;

public class ProgressOverlay : TalmeroViewModel
{
    /// <summary>
    /// Number of Begin calls not yet matched by an End; End clamps it so it never goes negative.
    /// </summary>
    private int count;

    public ProgressOverlay()
    {
        Visible = false;
    }

    public ProgressStyle Style
    {
    
        // The setter is private, so the style only changes through a Begin call made while count
        // is zero.
        private set
        {
            SetProperty(ref _type, value, StringTables.StringTable.GetString390(), true);
        }
        get
        {
            return _type;
        }
        
    }
    ProgressStyle _type = ProgressStyle.Spinner1;

    public float Progress
    {
        get
        {
            return _speed;
        }
        set
        {
            SetProperty(ref _speed, value, StringTables.StringTable.GetString398(), true);
        }
    }
    float _speed;
    public void BeginBusy(ProgressStyle style)
    {
        // The outermost call's choice wins: BeginBusy(A) then BeginBusy(B) leaves Style at A with
        // count 2.
        if(count==0)
        {
             Style = style;
            if(style==ProgressStyle.Spinner1)
            {
                Progress=0;
            }
        }
        count++;
        Visible = count>0;
        TalmeroInput.AddWhiteList(StringTables.StringTable.GetString388());
    }


    /// <summary>
    /// Adds one more nesting level with the current style; at count zero it also resets progress to
    /// 0 when the style is Spinner1.
    /// </summary>
    public void RestartBusy()
    {
        BeginBusy(Style);
    }

    
    /// <summary>
    /// Drops every nesting level at once, so a later EndBusy only clamps the counter at zero.
    /// </summary>
    public void ResetBusyOverlay()
    {
        count=0;
        Visible = false;
        TalmeroInput.RemoveWhiteList(StringTables.StringTable.GetString388());
    }
    public void ResetBusyOverlayAlt()
    {
        count = 0;
        Visible = false;
        TalmeroInput.RemoveWhiteList(StringTables.StringTable.GetString389());
    }
    public void EndBusy()
    {
        // Two Begins followed by three Ends give 1, 0, then -1 clamped to 0; the overlay hides at
        // the second End and stays hidden.
        count--;
        if(count<0)
        {
            count = 0;
        }
         Visible = count!=0;
        // The whitelist entry is removed only when the last nesting level ends.
        if (!Visible) 
        {
            TalmeroInput.RemoveWhiteList(StringTables.StringTable.GetString388());
        }
    }
    public float IndicatorSize
    {
        get
        {
            return _SpinSpeed;
        }
        set
        {
            SetProperty(ref _SpinSpeed, value, StringTables.StringTable.GetString395(), true);
        }
    }
    float _SpinSpeed = 300;
    public void BeginBusyReversed(ProgressStyle style)
    {
        // Uses the same nesting rule as BeginBusy; only the starting Spinner1 progress and the
        // whitelist key differ.
        if(count==0)
        {
             Style = style;
            if(style==ProgressStyle.Spinner1)
            {
                Progress=-1322;
            }
        }
        count++;
        Visible = count>0;
        TalmeroInput.AddWhiteList(StringTables.StringTable.GetString393());
    }

    public void BeginBusyShiftedBack(ProgressStyle style)
    {
        if(count==0)
        {
             Style = style;
            if(style==ProgressStyle.Spinner1)
            {
                Progress=-448;
            }
        }
        count++;
        Visible = count>0;
        TalmeroInput.AddWhiteList(StringTables.StringTable.GetString399());
    }

    public void BeginBusyShifted(ProgressStyle style)
    {
        if(count==0)
        {
             Style = style;
            if(style==ProgressStyle.Spinner1)
            {
                Progress=1282;
            }
        }
        count++;
        Visible = count>0;
        TalmeroInput.AddWhiteList(StringTables.StringTable.GetString392());
    }

    public void EndBusyAlt()
    {
        count--;
        if(count<0)
        {
            count = 0;
        }
         Visible = count!=0;
        if (!Visible) 
        {
            TalmeroInput.RemoveWhiteList(StringTables.StringTable.GetString396());
        }
    }

    public void HideAndResetBusy()
    {
        count = 0;
        Visible = false;
        TalmeroInput.RemoveWhiteList(StringTables.StringTable.GetString391());
    }

    public void ResetOverlayState()
    {
        count = 0;
        Visible = false;
        TalmeroInput.RemoveWhiteList(StringTables.StringTable.GetString394());
    }

    public void ResetOverlayStateAlt()
    {
        count = 0;
        Visible = false;
        TalmeroInput.RemoveWhiteList(StringTables.StringTable.GetString397());
    }

    public void SetProgressDeferred(float progress)
    {
        // Queues the assignment through EventDispatcher instead of setting it inline; the lambda
        // captures the value passed in.
        EventDispatcher.InvokeAction(() => Progress = progress);
    }

    public void SetProgressLater(float progress)
    {
        EventDispatcher.InvokeAction(() => Progress = progress);
    }

    public void SetProgressOnMainThread(float progress)
    {
        EventDispatcher.InvokeAction(() => Progress = progress);
    }
}
