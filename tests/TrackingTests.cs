/*
 * Exercises Tracking's pin saving and loading, and the time-limited visibility of skills with a
 * recorded gain.
 */
using Xunit;

namespace SkillsTracker.Tests;

public sealed class TrackingTests
{
    [Fact]
    public void SavedPinsLoadBackAndReplaceTheOldOnes()
    {
        var tracking = new Tracking();
        tracking.SetPinned(3, true);
        tracking.SetPinned(12, true);
        tracking.SetPinned(5, true);
        tracking.SetPinned(5, false);
        var saved = tracking.SavePins();
        // Loading null clears the existing pins.
        tracking.LoadPins(null);
        Assert.False(tracking.IsPinned(3));
        // Loading the saved value restores 3 and 12 but not 5, which was unpinned before saving.
        tracking.LoadPins(saved);
        Assert.Equal(new[] { true, true, false }, new[] { tracking.IsPinned(3), tracking.IsPinned(12), tracking.IsPinned(5) });
    }

    [Fact]
    public void GainsShowForFiveSecondsUntilCleared()
    {
        var tracking = new Tracking();
        tracking.SetPinned(1, true);
        tracking.RecordGain(2, 10);
        // A gain recorded at time 10 stays visible up to, but not including, 15.
        Assert.True(tracking.IsVisible(2, 14.9));
        Assert.False(tracking.IsVisible(2, 15));
        tracking.RecordGain(2, 20);
        // ClearTemporary drops gain-based visibility, while pinned skill 1 stays visible at any
        // time.
        tracking.ClearTemporary();
        Assert.False(tracking.IsVisible(2, 20));
        Assert.True(tracking.IsVisible(1, 1000));
    }
}
