using System;

namespace SkillsTracker;

[Flags]
internal enum DisplayMode
{
    Remaining = 1,
    Absolute = 2,
    Total = 4,
}
