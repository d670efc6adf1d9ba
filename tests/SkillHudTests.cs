/*
 * Renders three pinned skills through SkillHud into a Hud and reads back the anchored positions of
 * the icons under its status effect root, checking how icons wrap by m_effectsPerRow and
 * m_statusEffectSpacing and how adding Total to Absolute shifts them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace SkillsTracker.Tests;

public sealed class SkillHudTests
{
    [Fact]
    public void IconsWrapIntoRowsAndAbsoluteTotalsTakeTwoSlots()
    {
        var hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
        (hud.m_effectsPerRow, hud.m_statusEffectSpacing) = (3, 10);
        var skills = new Dictionary<Skills.SkillType, Skills.Skill>();
        var tracking = new Tracking();
        foreach (var type in new[] { Skills.SkillType.Swords, Skills.SkillType.Axes, Skills.SkillType.Bows })
        {
            skills[type] = new Player().GetSkills().GetSkill(type);
            tracking.SetPinned((int)type, true);
        }
        var view = hud.gameObject.AddComponent<SkillHud>();
        Vector2[] Positions(DisplayMode mode)
        {
            // Render runs several times on the same hud, and each read expects exactly three
            // icons, so each call must replace the previous icons rather than add to them.
            view.Render(hud, skills, tracking, mode, 2, 0);
            return hud.m_statusEffectListRoot.Cast<RectTransform>().Select(icon => icon.anchoredPosition).ToArray();
        }
        Assert.Equal(new Vector2[] { new(-24, 0), new(-4, -10), new(-14, -10) }, Positions(DisplayMode.Absolute));
        // Adding Total moves every icon down a row and gives them all an x of -9.
        Assert.Equal(new Vector2[] { new(-9, -10), new(-9, -20), new(-9, -30) }, Positions(DisplayMode.Absolute | DisplayMode.Total));
        hud.m_effectsPerRow = 1;
        // With one icon per row, each icon drops a further row and y steps by 10 from -20.
        Assert.Equal(new Vector2[] { new(-4, -20), new(-4, -30), new(-4, -40) }, Positions(DisplayMode.Absolute | DisplayMode.Total));
    }
}
