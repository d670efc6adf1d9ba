using System;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Skills.SkillType;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SkillsTracker.Tests;

/// <summary>Each feature through Plugin, loaded and driven as the example host does.</summary>
public sealed class PluginTests : IDisposable
{
    private readonly StringWriter log = new();
    private readonly Hud hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
    private readonly SkillsDialog dialog = new GameObject("SkillsDialog", typeof(RectTransform)).AddComponent<SkillsDialog>();
    private readonly Player player = new GameObject("Astrid").AddComponent<Player>();
    private Plugin plugin;

    public PluginTests()
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        Paths.ConfigPath = Directory.CreateTempSubdirectory().FullName;
        Localization.instance.SetLanguage("English");
        Console.SetOut(log);
        plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Player.m_localPlayer = player;
    }

    public void Dispose() => UnityEngine.Object.Destroy(plugin);

    private static Skills.Skill Learn(Player owner, Skills.SkillType type, float level = 0)
    {
        var skill = owner.GetSkills().GetSkill(type);
        skill.m_level = level;
        return skill;
    }

    private Button[] Toolbar() => dialog.GetComponentsInChildren<Button>(true).Where(button => button.name.StartsWith("SkillsTrackerOption")).ToArray();
    private string[] Labels() => Toolbar().Select(button => button.GetComponentInChildren<TMP_Text>(true).text).ToArray();
    private Toggle Checkbox(Skills.SkillType type) => dialog.m_listRoot.Find(type.ToString()).GetComponentInChildren<Toggle>(true);

    private (string Name, string Progress, Vector2 Position)[] Icons()
    {
        hud.UpdateStatusEffects(new() { "Rested" });
        return hud.m_statusEffectListRoot.Cast<RectTransform>().Where(icon => icon.gameObject.activeSelf).Select(icon =>
            (icon.Find("Name").GetComponent<TMP_Text>().text, icon.Find("TimeText").GetComponent<TMP_Text>().text, icon.anchoredPosition)).ToArray();
    }

    [Fact]
    public void LoadPatchesTheGameAndUnloadGivesEverythingBack()
    {
        Assert.Contains("SkillsTracker 1.0.1 loaded (fr.cylero.skillstracker).", log.ToString());
        var raise = AccessTools.Method(typeof(Skills.Skill), "Raise");
        Assert.Contains("fr.cylero.skillstracker", Harmony.GetPatchInfo(raise).Owners);
        var stranger = new GameObject("Bjorn").AddComponent<Player>();
        Learn(stranger, Swords);
        Learn(player, Swords);
        dialog.Setup(stranger);
        var scroll = (RectTransform)dialog.GetComponentInChildren<ScrollRect>(true).transform;
        (float height, float width) = (scroll.rect.height, dialog.GetComponentInChildren<GuiBar>(true).m_width);
        dialog.Setup(player);
        var bar = dialog.GetComponentInChildren<GuiBar>(true);
        Checkbox(Swords).isOn = true;
        Toolbar()[1].onClick.Invoke();
        Assert.Equal(2, Icons().Length);
        Assert.True(scroll.rect.height < height && bar.m_width < width);

        UnityEngine.Object.Destroy(plugin);
        Assert.False(Harmony.GetPatchInfo(raise)?.Owners.Contains("fr.cylero.skillstracker") ?? false);
        Assert.DoesNotContain(dialog.GetComponentsInChildren<Transform>(true).Concat(hud.GetComponentsInChildren<Transform>(true)),
            part => part.name.StartsWith("SkillsTracker"));
        Assert.Equal((height, width), (scroll.rect.height, bar.m_width));

        plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
        Assert.Equal(DisplayMode.Absolute, plugin.Mode);
    }

    [Fact]
    public void ToolbarButtonsToggleTheSettingsAndTheirLabelsFollow()
    {
        dialog.Setup(player);
        Assert.Equal(new[] { "XP earned", "Percentage", "Next level", "Auto off" }, Labels());
        foreach (var button in Toolbar()) button.onClick.Invoke();
        Assert.Equal(DisplayMode.Remaining | DisplayMode.Absolute | DisplayMode.Total, plugin.Mode);
        Assert.Equal(new[] { "XP remaining", "Absolute XP", "Level 100", "Auto on" }, Labels());
        plugin.ToggleAutomatic();
        Localization.instance.SetLanguage("French");
        MonoBehaviour.SendUpdate();
        Assert.Equal(new[] { "XP restante", "XP absolue", "Niveau 100", "Auto désactivé" }, Labels());
    }

    [Fact]
    public void PinsAreSavedPerCharacterAndOnlyTheLocalPlayerGetsCheckboxes()
    {
        Learn(player, Swords);
        Learn(player, Bows);
        var other = new GameObject("Bjorn").AddComponent<Player>();
        Learn(other, Swords);
        dialog.Setup(player);
        Checkbox(Swords).isOn = true;
        Assert.True(player.m_customData.ContainsKey("fr.cylero.skillstracker.pins"));

        Player.m_localPlayer = other;
        dialog.Setup(other);
        Assert.False(Checkbox(Swords).isOn);
        Player.m_localPlayer = player;
        dialog.Setup(player);
        Assert.True(Checkbox(Swords).isOn);
        Assert.False(Checkbox(Bows).isOn);
        dialog.Setup(other);
        Assert.Null(Checkbox(Swords));
    }

    [Fact]
    public void HudShowsPinnedSkillsAfterTheGamesOwnWithTheirProgress()
    {
        Learn(player, Swords, 3).m_accumulator = 0.9f;
        Learn(player, Bows);
        dialog.Setup(player);
        Checkbox(Swords).isOn = true;
        Assert.Equal(("Swords (3)", "20.00%", new Vector2(-4 - hud.m_statusEffectSpacing, 0)), Icons().Single(icon => icon.Name != "Rested"));
        plugin.ToggleAbsolute();
        Assert.Equal("0.9/4.5 XP", Icons()[1].Progress);
        plugin.ToggleRemaining();
        Assert.Equal("3.6/4.5 XP", Icons()[1].Progress);
        plugin.ToggleTotal();
        Assert.Equal("20293.7/20300.61 XP", Icons()[1].Progress);
        Localization.instance.AddWord("French", "skill_swords", "Épées");
        Localization.instance.SetLanguage("French");
        var french = Icons()[1];
        Assert.Equal(("Épées (3)", "20293,7/20300,61 XP"), (french.Name, french.Progress));
    }

    [Fact]
    public void AutomaticTrackingShowsTheLocalPlayersGainsUntilTurnedOff()
    {
        var bows = Learn(player, Bows);
        var others = Learn(new GameObject("Bjorn").AddComponent<Player>(), Swords);
        bows.Raise(0.1f);
        Assert.Single(Icons());
        plugin.ToggleAutomatic();
        bows.Raise(0);
        others.Raise(0.1f);
        Assert.Single(Icons());
        bows.Raise(0.1f);
        Assert.Equal("Bows (0)", Icons()[1].Name);
        plugin.ToggleAutomatic();
        Assert.Single(Icons());
    }
}
