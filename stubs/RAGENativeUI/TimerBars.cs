// Stand-in for RAGENativeUI: timer bars and their pool, printed as [timerbar] lines when they change.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace RAGENativeUI.Elements;

public abstract class TimerBar
{
    protected TimerBar(string label)
    {
        Label = label;
    }

    public string Label { get; set; }

    /// <summary>What the bar shows on the right, e.g. a percentage.</summary>
    public abstract string ValueText { get; }
}

public class BarTimerBar : TimerBar
{
    private float _percentage;

    public BarTimerBar(string label)
        : base(label)
    {
    }

    /// <summary>Filled part, 0 to 1.</summary>
    public float Percentage
    {
        get => _percentage;
        set => _percentage = Math.Max(0f, Math.Min(1f, value));
    }

    public Color ForegroundColor { get; set; } = Color.White;
    public Color BackgroundColor { get; set; } = Color.Gray;

    public override string ValueText => (_percentage * 100f).ToString("0", CultureInfo.InvariantCulture) + "%";
}

public class TimerBarPool
{
    private readonly List<TimerBar> _bars = new();
    private readonly Dictionary<TimerBar, string> _lastDrawn = new();

    public void Add(TimerBar timerBar)
    {
        if (!_bars.Contains(timerBar))
        {
            _bars.Add(timerBar);
        }
    }

    public void Remove(TimerBar timerBar)
    {
        _bars.Remove(timerBar);
        _lastDrawn.Remove(timerBar);
    }

    public void Clear()
    {
        _bars.Clear();
        _lastDrawn.Clear();
    }

    /// <summary>Prints <c>[timerbar] label value</c> for each bar whose label or value changed since last drawn.</summary>
    public void Draw()
    {
        foreach (TimerBar bar in _bars.ToList())
        {
            string line = "[timerbar] " + bar.Label + " " + bar.ValueText;
            if (!_lastDrawn.TryGetValue(bar, out string last) || last != line)
            {
                _lastDrawn[bar] = line;
                Console.WriteLine(line);
            }
        }
    }
}
