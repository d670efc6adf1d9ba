/*
 * Draws each visible tracked skill as a status-effect tile cloned from the HUD's template, placed
 * after the native effects in the same grid. Render runs on every HUD status update. It walks the
 * skill dictionary, reuses a pooled list of StatusIcon objects in order, and hides any leftovers.
 * Each StatusIcon caches what it last drew, so its text is rebuilt only when an input changes. The
 * clones live under the HUD's list root, so OnDestroy removes them explicitly.
 */
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SkillsTracker;

internal sealed class SkillHud : MonoBehaviour
{
    private sealed class StatusIcon
    {
        private readonly Image icon;
        private readonly TMP_Text name;
        private readonly TMP_Text progress;
        private Skills.SkillType type;
        private string? language;
        /// <summary>
        /// The -1 start differs from any real whole level, so the first Render always builds both
        /// labels.
        /// </summary>
        private float level = -1f;
        private float accumulator;
        private DisplayMode mode;
        private float width;
        internal RectTransform? Rect { get; }

        internal StatusIcon(Hud hud)
        {
            Rect = Instantiate(hud.m_statusEffectTemplate, hud.m_statusEffectListRoot);
            Rect.name = "SkillsTrackerStatus";
            icon = Rect.Find("Icon").GetComponent<Image>();
            name = Rect.Find("Name").GetComponent<TMP_Text>();
            progress = Rect.Find("TimeText").GetComponent<TMP_Text>();
            // Hides the cooldown and timer bar and stops the animators so the clone stays static.
            // Raycasts are turned off so the tile never blocks clicks.
            Rect.Find("Cooldown").gameObject.SetActive(false);
            Rect.Find("TimeBar").gameObject.SetActive(false);
            foreach (var animator in Rect.GetComponentsInChildren<Animator>(true)) animator.enabled = false;
            foreach (var graphic in Rect.GetComponentsInChildren<Graphic>(true)) graphic.raycastTarget = false;
            SetTextSizing(name);
            SetTextSizing(progress);
            name.gameObject.SetActive(true);
            progress.gameObject.SetActive(true);
        }

        private static void SetTextSizing(TMP_Text label)
        {
            // Long text shrinks down to size 8 instead of wrapping, then ends with an ellipsis.
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.overflowMode = TextOverflowModes.Ellipsis;
            label.fontSizeMin = 8;
            label.enableAutoSizing = true;
        }

        internal void Render(Skills.SkillType skillType, Skills.Skill skill, DisplayMode display, Vector2 position, float slotWidth, string? currentLanguage)
        {
            if (Rect!.anchoredPosition != position) Rect.anchoredPosition = position;
            if (width != slotWidth)
            {
                width = slotWidth;
                // Both labels fit the slot width minus a 4-unit margin, so a double-width tile
                // gets wider labels.
                name.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width - 4);
                progress.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width - 4);
            }
            if (icon.sprite != skill.m_info.m_icon) icon.sprite = skill.m_info.m_icon;
            // Unity's object-to-bool conversion disables the image when the skill has no icon
            // sprite.
            if (icon.enabled != icon.sprite) icon.enabled = icon.sprite;
            bool languageChanged = currentLanguage != language;
            int rounded = (int)skill.m_level;
            // The name shows only the whole level, so it is rebuilt on a language change, a
            // different skill in this slot, or a crossed level.
            if (languageChanged || type != skillType || (int)level != rounded)
            {
                language = currentLanguage;
                type = skillType;
                string key = "skill_" + skillType.ToString().ToLowerInvariant();
                string localized = Localization.instance.Localize("$" + key);
                // When Localize returns the key in brackets, the enum name is shown instead.
                string localName = localized == "[" + key + "]" ? skillType.ToString() : localized;
                name.text = $"{localName} ({rounded})";
            }
            // The progress text also depends on the fractional level, the accumulator and the
            // display mode, so it has its own change check.
            if (languageChanged || mode != display || level != skill.m_level || accumulator != skill.m_accumulator)
            {
                mode = display;
                level = skill.m_level;
                accumulator = skill.m_accumulator;
                bool total = (mode & DisplayMode.Total) != 0;
                // French uses fr-FR number formatting; every other language uses the current
                // culture.
                var culture = language == "French" ? CultureInfo.GetCultureInfo("fr-FR") : CultureInfo.CurrentCulture;
                progress.text = Progress.Calculate(level, accumulator, total).Format(mode, culture);
            }
            if (!Rect.gameObject.activeSelf) Rect.gameObject.SetActive(true);
        }
    }

    private readonly List<StatusIcon> icons = new();
    /// <summary>
    /// Absolute and Total together produce the longest text, so those tiles take two slots.
    /// </summary>
    private const DisplayMode WideProgress = DisplayMode.Absolute | DisplayMode.Total;

    internal void Render(Hud hud, Dictionary<Skills.SkillType, Skills.Skill> skills, Tracking tracking,
        DisplayMode mode, int nativeCount, double now)
    {
        int shown = 0;
        int perRow = Mathf.Max(1, hud.m_effectsPerRow);
        float spacing = hud.m_statusEffectSpacing;
        // The double width applies only when a row holds more than one slot.
        int width = (mode & WideProgress) == WideProgress && perRow > 1 ? 2 : 1;
        // Slot numbering continues after the game's own status icons.
        int slot = nativeCount;
        string? language = null;
        foreach (var pair in skills)
        {
            if (!tracking.IsVisible((int)pair.Key, now)) continue;
            // The language is read once per render, and only if at least one skill is visible.
            if (shown == 0) language = Localization.instance.GetSelectedLanguage();
            if (shown == icons.Count) icons.Add(new StatusIcon(hud));
            else if (!icons[shown].Rect) icons[shown] = new StatusIcon(hud);
            int column = slot % perRow;
            // A wide tile never straddles rows. With perRow 4 and slot 7, column 3 plus width 2
            // exceeds 4, so slot moves to 8 and column to 0.
            if (column + width > perRow)
            {
                slot += perRow - column;
                column = 0;
            }
            // Tiles grow leftward and downward. A double tile is centred over its two columns: at
            // column 0 with spacing 60, x = -4 - 0.5·60 = -34, and y = -row·spacing.
            icons[shown].Render(pair.Key, pair.Value, mode, new Vector2(-4 - (column + (width - 1) * 0.5f) * spacing, -(slot / perRow) * spacing), width * spacing, language);
            slot += width;
            shown++;
        }
        // Tiles not needed this frame are hidden rather than destroyed, so they can be reused
        // later.
        for (int unused = shown; unused < icons.Count; unused++)
            if (icons[unused].Rect && icons[unused].Rect!.gameObject.activeSelf)
                icons[unused].Rect!.gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        foreach (var icon in icons)
            if (icon.Rect) Destroy(icon.Rect!.gameObject);
    }
}
