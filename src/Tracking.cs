using System.Collections.Generic;
using System.Linq;

namespace SkillsTracker;

internal sealed class Tracking
{
    private const double GainSeconds = 5;
    private readonly HashSet<int> pinned = new();
    private readonly Dictionary<int, double> gains = new();

    internal bool IsPinned(int skill) => pinned.Contains(skill);

    internal void SetPinned(int skill, bool pin)
    {
        if (pin) pinned.Add(skill);
        else pinned.Remove(skill);
    }

    internal string SavePins() => string.Join(",", pinned.OrderBy(skill => skill));

    internal void LoadPins(string? saved)
    {
        pinned.Clear();
        foreach (var part in (saved ?? "").Split(','))
            if (int.TryParse(part, out var skill)) pinned.Add(skill);
    }

    internal void RecordGain(int skill, double now) => gains[skill] = now;

    internal bool IsVisible(int skill, double now)
        => pinned.Contains(skill) || (gains.TryGetValue(skill, out var last) && now - last < GainSeconds);

    internal void ClearTemporary() => gains.Clear();
}
