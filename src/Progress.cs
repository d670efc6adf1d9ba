/*
 * Turns a skill's level and accumulator into a current/goal XP pair and formats it as a percentage
 * or as XP values. The goal is either the threshold of the current level or the cumulative total
 * to level 100.
 */
using System;
using System.Globalization;

namespace SkillsTracker;

internal readonly struct Progress
{
    private const int MaxLevel = 100;
    /// <summary>
    /// Cumulative[n] is the XP needed from level 0 to level n, so Cumulative[100] is the full
    /// total.
    /// </summary>
    private static readonly double[] Cumulative = BuildThresholds();
    internal readonly double Current;
    internal readonly double Goal;

    private Progress(double current, double goal)
    {
        Current = current;
        Goal = goal;
    }

    internal static Progress Calculate(float level, float accumulator, bool total)
    {
        // Level 37.6 floors to 37. At level 100 the index stays at 99 and current equals goal,
        // which shows 100%.
        int floor = Math.Max(0, Math.Min(MaxLevel, (int)level));
        int index = Math.Min(floor, MaxLevel - 1);
        double goal = Threshold(index);
        double current = floor == MaxLevel ? goal : Math.Max(0, Math.Min(goal, accumulator));
        return total ? new Progress(Cumulative[index] + current, Cumulative[MaxLevel]) : new Progress(current, goal);
    }

    internal string Format(DisplayMode mode, CultureInfo culture)
    {
        double value = (mode & DisplayMode.Remaining) != 0 ? Goal - Current : Current;
        if ((mode & DisplayMode.Absolute) == 0)
            return (value / Goal * 100).ToString("F2", culture) + "%";
        return value.ToString("0.##", culture) + "/" + Goal.ToString("0.##", culture) + " XP";
    }

    /// <summary>
    /// The goal is never zero: level 0 gives 0.5·1+0.5 = 1, and level 3 gives 0.5·8+0.5 = 4.5.
    /// </summary>
    private static float Threshold(int level) => (0.5f * (float)Math.Pow(level + 1, 1.5)) + 0.5f;

    private static double[] BuildThresholds()
    {
        var totals = new double[MaxLevel + 1];
        for (int level = 0; level < MaxLevel; level++) totals[level + 1] = totals[level] + Threshold(level);
        return totals;
    }
}
