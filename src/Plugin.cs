/*
 * Adds skill-progress tiles to the HUD's status-effect area and a toolbar and pin checkboxes to
 * the skills dialog, driven by four config switches. Three Harmony postfixes are the only entry
 * points: the skill raise patch records XP gains, the dialog setup patch binds a SkillsMenu, and
 * the HUD status patch renders a SkillHud on every update. Each patch reaches the plugin through
 * the static instance and calls SelectCharacter first, so the tracking state always matches the
 * current local Player object. Pins are stored as a string in that player's m_customData under
 * PinsKey. OnDestroy removes the patches and the added components.
 */
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace SkillsTracker;

[BepInPlugin(Guid, "SkillsTracker", Version)]
public sealed class Plugin : BaseUnityPlugin
{
    private const string Guid = "fr.cylero.skillstracker";
    private const string Version = "1.0.1";
    private const string PinsKey = Guid + ".pins";
    private static Plugin? instance;
    /// <summary>
    /// Field reference to the private m_skillData dictionary of a Skills object. It is used to list
    /// skills for the HUD and to check that a raised Skill belongs to the local player.
    /// </summary>
    private static readonly AccessTools.FieldRef<Skills, System.Collections.Generic.Dictionary<Skills.SkillType, Skills.Skill>>
        SkillData = AccessTools.FieldRefAccess<Skills, System.Collections.Generic.Dictionary<Skills.SkillType, Skills.Skill>>("m_skillData");
    private Harmony? harmony;
    private Player? character;
    private SkillHud? hud;
    private SkillsMenu? menu;
    private readonly Tracking tracking = new();
    private ConfigEntry<bool>? remaining;
    private ConfigEntry<bool>? absolute;
    private ConfigEntry<bool>? total;
    private ConfigEntry<bool>? automatic;

    internal static bool French => Localization.instance.GetSelectedLanguage() == "French";
    /// <summary>
    /// Packs the three display switches into flags: Remaining and Total on with Absolute off gives
    /// Remaining|Total, and all off gives 0.
    /// </summary>
    internal DisplayMode Mode => (remaining!.Value ? DisplayMode.Remaining : 0) |
        (absolute!.Value ? DisplayMode.Absolute : 0) | (total!.Value ? DisplayMode.Total : 0);
    internal bool Automatic => automatic!.Value;
    internal bool IsPinned(Skills.SkillType skill) => tracking.IsPinned((int)skill);

    private void Awake()
    {
        remaining = Config.Bind("Display", "Remaining", false, "Show XP remaining instead of XP earned.");
        absolute = Config.Bind("Display", "Absolute", false, "Show XP values instead of percentages.");
        total = Config.Bind("Display", "TotalToLevel100", false, "Show cumulative progress to level 100.");
        automatic = Config.Bind("Tracking", "Automatic", false, "Show unpinned skills for five seconds after they gain XP.");
        // When automatic tracking is switched off, temporary entries are cleared at once, so
        // recently gained skills disappear without waiting for their window to run out.
        automatic.SettingChanged += (_, _) => { if (!automatic.Value) tracking.ClearTemporary(); };
        // The instance is set before PatchAll, so a patch that fires right away already finds it.
        instance = this;
        harmony = new Harmony(Guid);
        harmony.PatchAll(typeof(Plugin).Assembly);
        Logger.LogInfo($"SkillsTracker {Info.Metadata.Version} loaded ({Info.Metadata.GUID}).");
    }

    private void OnDestroy()
    {
        harmony?.UnpatchSelf();
        // Clearing the instance makes any patch call that still arrives return at its first guard.
        instance = null;
        if (hud) Destroy(hud);
        if (menu) Destroy(menu);
    }

    private void SelectCharacter(Player player)
    {
        // ReferenceEquals compares object identity and skips Unity's null overload. The HUD patch
        // calls this every update, so pins are reloaded only when a different Player object
        // appears.
        if (ReferenceEquals(character, player)) return;
        character = player;
        string? saved = null;
        // A missing or destroyed player, or an absent key, leaves saved null and passes null to
        // LoadPins.
        if (player) player.m_customData.TryGetValue(PinsKey, out saved);
        tracking.LoadPins(saved);
    }

    internal void SetPinned(Player player, Skills.SkillType skill, bool pinned)
    {
        // Only the local player's pins can change; a call for any other player is ignored.
        if (!player || player != Player.m_localPlayer) return;
        SelectCharacter(player);
        tracking.SetPinned((int)skill, pinned);
        // The serialized pins are rewritten after every single change, so m_customData always
        // holds the current set.
        character!.m_customData[PinsKey] = tracking.SavePins();
    }

    internal void ToggleRemaining() => remaining!.Value = !remaining.Value;
    internal void ToggleAbsolute() => absolute!.Value = !absolute.Value;
    internal void ToggleTotal() => total!.Value = !total.Value;
    internal void ToggleAutomatic() => automatic!.Value = !automatic.Value;

    [HarmonyPatch(typeof(Skills.Skill), "Raise")]
    private static class WatchExperience
    {
        /// <summary>
        /// Captures the accumulator before Raise runs, so the postfix can see growth even when
        /// Raise returns false.
        /// </summary>
        private static void Prefix(Skills.Skill __instance, out float __state) => __state = __instance.m_accumulator;

        private static void Postfix(Skills.Skill __instance, float __state, bool __result)
        {
            if (!instance || !instance!.Automatic || Player.m_localPlayer is not { } player || !player) return;
            // A call counts as a gain only if Raise returned true or the accumulator grew past its
            // captured value.
            if (!__result && __instance.m_accumulator <= __state) return;
            var skillType = __instance.m_info.m_skill;
            // Skill objects can belong to other characters. Only the exact instance stored in the
            // local player's dictionary is recorded.
            if (!SkillData(player.GetSkills()).TryGetValue(skillType, out var skill) || skill != __instance) return;
            instance.SelectCharacter(player);
            // Unscaled time keeps the gain timestamps independent of the game's time scale.
            instance.tracking.RecordGain((int)skillType, UnityEngine.Time.unscaledTimeAsDouble);
        }
    }

    [HarmonyPatch(typeof(SkillsDialog), "Setup")]
    private static class SetupMenu
    {
        /// <summary>
        /// __0 is the player passed to Setup. Parameters that start with three underscores are
        /// private dialog fields that Harmony injects.
        /// </summary>
        private static void Postfix(SkillsDialog __instance, Player __0,
            System.Collections.Generic.List<UnityEngine.GameObject> ___m_elements, UnityEngine.UI.ScrollRect ___skillListScrollRect, UnityEngine.UI.Scrollbar ___scrollbar)
        {
            if (!instance || !__0 || __0 != Player.m_localPlayer) return;
            instance!.SelectCharacter(__0);
            // The existing component is reused on later Setup calls, so the toolbar and checkboxes
            // are built only once per dialog.
            var bindMenu = __instance.TryGetComponent<SkillsMenu>(out var existing) ? existing : __instance.gameObject.AddComponent<SkillsMenu>();
            instance.menu = bindMenu;
            bindMenu.Bind(instance, __0, __instance, __0.GetSkills().GetSkillList(), ___m_elements, ___skillListScrollRect, ___scrollbar);
        }
    }

    [HarmonyPatch(typeof(Hud), "UpdateStatusEffects")]
    private static class UpdateHud
    {
        private static void Postfix(Hud __instance, System.Collections.Generic.List<UnityEngine.RectTransform> ___m_statusEffects)
        {
            // The template and the list root are checked here because StatusIcon clones the
            // template into that root.
            if (!instance || Player.m_localPlayer is not { } player || !player || !__instance.m_statusEffectTemplate || !__instance.m_statusEffectListRoot) return;
            instance!.SelectCharacter(player);
            var bindHud = __instance.TryGetComponent<SkillHud>(out var existing) ? existing : __instance.gameObject.AddComponent<SkillHud>();
            instance.hud = bindHud;
            // The count of native status effects lets the skill tiles continue in the grid after
            // the game's own icons.
            bindHud.Render(__instance, SkillData(player.GetSkills()), instance.tracking, instance.Mode, ___m_statusEffects.Count, UnityEngine.Time.unscaledTimeAsDouble);
        }
    }
}
