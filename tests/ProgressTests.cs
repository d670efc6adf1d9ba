/*
 * Checks how Progress.Calculate turns a level and accumulator into current and goal values, per
 * level or toward level 100, with current held at the goal once level 100 is reached or passed.
 */
using Xunit;

namespace SkillsTracker.Tests;

public sealed class ProgressTests
{
    [Fact]
    public void GoalsArePerLevelOrToLevel100AndCappedThere()
    {
        var level3 = Progress.Calculate(3, 0.9f, false);
        Assert.Equal(0.9, level3.Current, 5);
        Assert.Equal(4.5, level3.Goal);
        // At level 0 an accumulator of 7 still yields a current of only 1.
        Assert.Equal(1, Progress.Calculate(0, 7, false).Current);
        var total = Progress.Calculate(1, 0.5f, true);
        Assert.Equal(1.5, total.Current);
        Assert.Equal(20300.61, total.Goal, 2);
        // Total mode at level 100 and per-level mode at 130 both report a current equal to the
        // goal.
        foreach (var capped in new[] { Progress.Calculate(100, 0, true), Progress.Calculate(130, 0, false) })
            Assert.Equal(capped.Goal, capped.Current);
    }
}
