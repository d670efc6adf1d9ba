/*
 * Adds a four-button options toolbar above the skills dialog's scroll list and a pin checkbox at
 * the right end of each skill row. Bind runs after every dialog Setup. It builds the toolbar once,
 * builds checkboxes for rows it has not seen yet, updates each checkbox's skill and state from the
 * plugin's pins, and resizes the list content. Button clicks flip config values through the plugin
 * and refresh the labels right away. Update catches changes made elsewhere. OnDestroy reverses
 * every layout change: scroll offsets, bar widths, and the added objects.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace SkillsTracker;

internal sealed class SkillsMenu : MonoBehaviour
{
    private sealed class SkillCheckbox
    {
        internal readonly Toggle Toggle;
        internal readonly GameObject Mark;
        internal readonly GuiBar[] Bars;
        internal Skills.SkillType Skill;

        internal SkillCheckbox(Toggle toggle, GameObject mark, GuiBar[] bars)
        {
            Toggle = toggle;
            Mark = mark;
            Bars = bars;
        }
    }

    private const float ToolbarHeight = 32;
    /// <summary>
    /// The scroll view gives up the toolbar height plus a 6-unit gap.
    /// </summary>
    private const float ToolbarSpace = ToolbarHeight + 6;
    /// <summary>
    /// Each row's bars lose this much width to make room for the checkbox at the row's right edge.
    /// </summary>
    private const float CheckboxGutter = 32;
    /// <summary>
    /// Keyed by row object, so rows that survive between Setup calls keep their checkbox. Only rows
    /// seen for the first time get a new one.
    /// </summary>
    private readonly Dictionary<GameObject, SkillCheckbox> checkboxes = new();
    /// <summary>
    /// Slots follow the button order: remaining, absolute, total, automatic.
    /// </summary>
    private readonly TMP_Text[] labels = new TMP_Text[4];
    private Plugin? plugin;
    private Player? player;
    private RectTransform? toolbar;
    private RectTransform? scrollRect;
    private RectTransform? scrollbarRect;
    private RectTransform? listRoot;
    private float rowsHeight;
    private DisplayMode displayedMode;
    private bool displayedAuto;
    private bool displayedFrench;

    internal void Bind(Plugin tracker, Player localPlayer, SkillsDialog dialog, List<Skills.Skill> skills, List<GameObject> rows, ScrollRect scroll, Scrollbar scrollbar)
    {
        plugin = tracker;
        player = localPlayer;
        if (!toolbar) CreateToolbar(dialog, scroll, scrollbar);
        // Only indexes present in both lists are handled. skills[index] is taken to be the skill
        // shown by rows[index].
        int count = Math.Min(skills.Count, rows.Count);
        listRoot = dialog.m_listRoot;
        // Content height for the rows: 20 rows at a spacing of 54 need 1080.
        rowsHeight = count * dialog.m_spacing;
        FitListHeight();
        for (int index = 0; index < count; index++)
        {
            var row = rows[index];
            if (!checkboxes.TryGetValue(row, out var checkbox))
            {
                checkbox = CreateCheckbox(row);
                checkboxes.Add(row, checkbox);
            }
            checkbox.Skill = skills[index].m_info.m_skill;
            bool pinned = plugin.IsPinned(checkbox.Skill);
            // The silent setter keeps the restored state from firing onValueChanged, which would
            // call SetPinned again.
            checkbox.Toggle.SetIsOnWithoutNotify(pinned);
            checkbox.Mark.SetActive(pinned);
        }
        RefreshLabels();
    }

    private void Update()
    {
        // Refreshes the labels when the mode, the automatic switch or the language changed outside
        // the toolbar.
        if (toolbar && plugin && (displayedMode != plugin!.Mode || displayedAuto != plugin.Automatic || displayedFrench != Plugin.French))
            RefreshLabels();
    }

    private void CreateToolbar(SkillsDialog dialog, ScrollRect scroll, Scrollbar scrollbar)
    {
        scrollRect = (RectTransform)scroll.transform;
        toolbar = NewRect("SkillsTrackerOptions", scrollRect.parent);
        // The toolbar sits right after the scroll rect among its siblings, so it draws above the
        // list.
        toolbar.SetSiblingIndex(scrollRect.GetSiblingIndex() + 1);
        // The toolbar is anchored to the scroll rect's top edge, sits 2 units below it and is
        // ToolbarHeight tall. The scroll rect's top is then lowered by ToolbarSpace so the two do
        // not overlap.
        toolbar.anchorMin = new Vector2(scrollRect.anchorMin.x, scrollRect.anchorMax.y);
        toolbar.anchorMax = scrollRect.anchorMax;
        toolbar.offsetMax = scrollRect.offsetMax - new Vector2(0, 2);
        toolbar.offsetMin = new Vector2(scrollRect.offsetMin.x, toolbar.offsetMax.y - ToolbarHeight);
        scrollRect.offsetMax -= new Vector2(0, ToolbarSpace);
        // A scrollbar outside the scroll rect needs its own shift; one inside moves together with
        // the scroll rect.
        if (scrollbar && !scrollbar.transform.IsChildOf(scrollRect))
        {
            scrollbarRect = (RectTransform)scrollbar.transform;
            scrollbarRect.offsetMax -= new Vector2(0, ToolbarSpace);
        }
        // Copies the look of the first dialog button outside the list that has a sprite and a text
        // label. The result may be null, and AddButton handles that.
        var style = Array.Find(dialog.GetComponentsInChildren<Button>(true), button =>
            button.image && button.image.sprite && !button.transform.IsChildOf(scrollRect) &&
            button.GetComponentInChildren<TMP_Text>(true));
        AddButton(0, style, dialog.m_totalSkillText, plugin!.ToggleRemaining);
        AddButton(1, style, dialog.m_totalSkillText, plugin.ToggleAbsolute);
        AddButton(2, style, dialog.m_totalSkillText, plugin.ToggleTotal);
        AddButton(3, style, dialog.m_totalSkillText, plugin.ToggleAutomatic);
    }

    private void AddButton(int index, Button nativeButton, TMP_Text nativeLabel, UnityAction click)
    {
        var root = NewRect("SkillsTrackerOption" + index, toolbar!);
        // Each button takes a quarter of the toolbar: index 1 spans 0.25–0.5, inset 2 units on
        // each side.
        root.anchorMin = new Vector2((float)index / 4, 0);
        root.anchorMax = new Vector2((float)(index + 1) / 4, 1);
        root.offsetMin = new Vector2(2, 0);
        root.offsetMax = new Vector2(-2, 0);
        var image = root.gameObject.AddComponent<Image>();
        var button = root.gameObject.AddComponent<Button>();
        button.targetGraphic = image;
        if (nativeButton)
        {
            image.sprite = nativeButton.image.sprite;
            image.type = nativeButton.image.type;
            image.color = nativeButton.image.color;
            button.colors = nativeButton.colors;
            button.spriteState = nativeButton.spriteState;
            // The new object carries only an Image and a Button, so an Animation transition
            // becomes a colour tint.
            button.transition = nativeButton.transition == Selectable.Transition.Animation ? Selectable.Transition.ColorTint : nativeButton.transition;
            var nativeText = nativeButton.GetComponentInChildren<TMP_Text>(true);
            // The label's font comes from the borrowed button's text when there is one, otherwise
            // from the dialog's total-skill text.
            if (nativeText) nativeLabel = nativeText;
        }
        else image.color = new Color(0.25f, 0.2f, 0.14f, 0.95f);
        var labelRect = NewRect("Label", root);
        labelRect.anchorMin = Vector2.zero;
        labelRect.anchorMax = Vector2.one;
        labelRect.offsetMin = new Vector2(4, 1);
        labelRect.offsetMax = new Vector2(-4, -1);
        var label = labelRect.gameObject.AddComponent<TextMeshProUGUI>();
        label.font = nativeLabel.font;
        label.fontSharedMaterial = nativeLabel.fontSharedMaterial;
        label.fontStyle = nativeLabel.fontStyle;
        label.fontWeight = nativeLabel.fontWeight;
        label.color = nativeLabel.color;
        label.fontSize = 17;
        label.fontSizeMax = 17;
        label.fontSizeMin = 10;
        label.enableAutoSizing = true;
        label.alignment = TextAlignmentOptions.Center;
        label.textWrappingMode = TextWrappingModes.NoWrap;
        label.raycastTarget = false;
        labels[index] = label;
        button.onClick.AddListener(click);
        // Added after the toggle action, so the label shows the new value as soon as the click
        // ends.
        button.onClick.AddListener(RefreshLabels);
    }

    private void RefreshLabels()
    {
        displayedMode = plugin!.Mode;
        displayedAuto = plugin.Automatic;
        displayedFrench = Plugin.French;
        labels[0].text = (displayedMode & DisplayMode.Remaining) != 0 ? Translate("XP restante", "XP remaining") : Translate("XP acquise", "XP earned");
        labels[1].text = (displayedMode & DisplayMode.Absolute) != 0 ? Translate("XP absolue", "Absolute XP") : Translate("Pourcentage", "Percentage");
        labels[2].text = (displayedMode & DisplayMode.Total) != 0 ? Translate("Niveau 100", "Level 100") : Translate("Niveau suivant", "Next level");
        labels[3].text = displayedAuto ? Translate("Auto activé", "Auto on") : Translate("Auto désactivé", "Auto off");
    }

    /// <summary>
    /// Reads the language flag cached by RefreshLabels, so all four labels use the same language.
    /// </summary>
    private string Translate(string french, string english) => displayedFrench ? french : english;

    private SkillCheckbox CreateCheckbox(GameObject row)
    {
        var rowRect = (RectTransform)row.transform;
        var bars = row.GetComponentsInChildren<GuiBar>();
        // The bars are narrowed before the checkbox is placed in the gutter they free up.
        ResizeBars(bars, -CheckboxGutter);
        var root = NewRect("SkillsTrackerCheckbox", rowRect);
        // The box is anchored to the row's right middle and centred 16 units in from the edge, in
        // a 26×26 frame.
        root.anchorMin = root.anchorMax = new Vector2(1, 0.5f);
        root.anchoredPosition = new Vector2(-CheckboxGutter / 2, 0);
        root.sizeDelta = new Vector2(26, 26);
        var image = root.gameObject.AddComponent<Image>();
        image.color = new Color(0.76f, 0.63f, 0.43f);
        MakeBox("Background", root, new Vector2(22, 22), new Color(0.11f, 0.08f, 0.06f));
        var check = NewRect("Checkmark", root);
        check.sizeDelta = new Vector2(17, 17);
        var stroke = new Color(1, 0.84f, 0.49f);
        // The checkmark is made of two bars rotated by ±45°, forming a tick.
        var shortStroke = MakeBox("ShortStroke", check, new Vector2(7, 3), stroke);
        shortStroke.rectTransform.anchoredPosition = new Vector2(-4, -1);
        shortStroke.rectTransform.localRotation = Quaternion.Euler(0, 0, -45);
        var longStroke = MakeBox("LongStroke", check, new Vector2(13, 3), stroke);
        longStroke.rectTransform.anchoredPosition = new Vector2(2.5f, 1);
        longStroke.rectTransform.localRotation = Quaternion.Euler(0, 0, 45);
        var toggle = root.gameObject.AddComponent<Toggle>();
        toggle.targetGraphic = image;
        var checkbox = new SkillCheckbox(toggle, check.gameObject, bars);
        // The listener captures this checkbox. Bind reassigns checkbox.Skill, so a reused row
        // always pins the skill it currently shows.
        toggle.onValueChanged.AddListener(value =>
        {
            checkbox.Mark.SetActive(value);
            plugin!.SetPinned(player!, checkbox.Skill, value);
        });
        return checkbox;
    }

    private static void ResizeBars(GuiBar[] bars, float widthChange)
    {
        foreach (var bar in bars)
        {
            if (!bar) continue;
            var rect = (RectTransform)bar.transform;
            rect.offsetMax += new Vector2(widthChange, 0);
            // A negative widthChange narrows the bar and a positive one restores it. SetWidth
            // receives the width after the offset change.
            bar.SetWidth(rect.rect.width);
        }
    }

    private static Image MakeBox(string name, RectTransform parent, Vector2 size, Color color)
    {
        var rect = NewRect(name, parent);
        rect.sizeDelta = size;
        var image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        image.raycastTarget = false;
        return image;
    }

    private static RectTransform NewRect(string name, Transform parent)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        // Passing false keeps the local layout values instead of preserving the world position.
        rect.SetParent(parent, false);
        return rect;
    }

    private void FitListHeight()
        => listRoot!.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, Mathf.Max(scrollRect!.rect.height, rowsHeight));

    private void OnDestroy()
    {
        if (toolbar) Destroy(toolbar!.gameObject);
        if (scrollRect)
        {
            // Gives back the height taken in CreateToolbar, then refits the list to the taller
            // viewport.
            scrollRect!.offsetMax += new Vector2(0, ToolbarSpace);
            if (listRoot) FitListHeight();
        }
        if (scrollbarRect) scrollbarRect!.offsetMax += new Vector2(0, ToolbarSpace);
        foreach (var checkbox in checkboxes.Values)
        {
            // Returns the gutter width to the bars before the checkbox objects are destroyed.
            ResizeBars(checkbox.Bars, CheckboxGutter);
            if (checkbox.Toggle) Destroy(checkbox.Toggle.gameObject);
        }
    }
}
