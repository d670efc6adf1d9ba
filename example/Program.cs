// Plays the host's part: the loader adds the plug-in's component to its own object, and the game opens
// its skills dialog, runs HUD frames and raises skills, as the commands typed on standard input say.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using SkillsTracker;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
var hud = new GameObject("Hud", typeof(RectTransform)).AddComponent<Hud>();
var dialog = new GameObject("SkillsDialog", typeof(RectTransform)).AddComponent<SkillsDialog>();
var effects = new List<string> { "Rested" };
var players = new Dictionary<string, Player>();
foreach (var (key, word) in new[] { ("swords", "Épées"), ("axes", "Haches"), ("bows", "Arcs"), ("run", "Course"), ("jump", "Saut"), ("swim", "Nage"), ("cooking", "Cuisine") })
    Localization.instance.AddWord("French", "skill_" + key, word);
SwitchPlayer("Astrid");
Console.WriteLine("Commands: raise <skill> <xp>, skills, click <1-4>, pin <skill>, unpin <skill>, hud, wait <seconds>, language <name>, player <name>, quit");
Console.WriteLine("Skills: " + string.Join(", ", Enum.GetNames<Skills.SkillType>().Skip(1)));

while (Console.ReadLine() is { } line && line.Trim() != "quit")
{
    var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (words.FirstOrDefault())
        {
            case null: break;
            case "raise":
                bool levelUp = Player.m_localPlayer.GetSkills().GetSkill(Skill(words[1])).Raise(float.Parse(words[2], CultureInfo.InvariantCulture));
                Console.WriteLine(levelUp ? "Level up!" : "XP gained.");
                break;
            case "skills":
                dialog.Setup(Player.m_localPlayer);
                PrintDialog();
                break;
            case "click":
                Toolbar()[int.Parse(words[1]) - 1].onClick.Invoke();
                PrintDialog();
                break;
            case "pin" or "unpin":
                var row = dialog.m_listRoot.Find(Skill(words[1]).ToString()) ?? throw new ArgumentException("no row for that skill: raise it, then type skills");
                row.GetComponentInChildren<Toggle>(true).isOn = words[0] == "pin";
                PrintDialog();
                break;
            case "hud":
                hud.UpdateStatusEffects(effects);
                MonoBehaviour.SendUpdate();
                foreach (RectTransform icon in hud.m_statusEffectListRoot)
                    if (icon.gameObject.activeSelf)
                        Console.WriteLine($"{Text(icon, "Name"),-16} {Text(icon, "TimeText"),-22} at ({icon.anchoredPosition.x}, {icon.anchoredPosition.y})");
                break;
            case "wait": Thread.Sleep(TimeSpan.FromSeconds(double.Parse(words[1], CultureInfo.InvariantCulture))); break;
            case "language": Localization.instance.SetLanguage(words[1]); break;
            case "player": SwitchPlayer(words[1]); break;
            default: Console.WriteLine($"Unknown command '{words[0]}'."); break;
        }
    }
    catch (Exception error) when (error is FormatException or IndexOutOfRangeException or ArgumentException)
    {
        Console.WriteLine($"Cannot do '{line}': {error.Message}");
    }
}

UnityEngine.Object.Destroy(plugin);
int left = dialog.GetComponentsInChildren<Transform>(true).Concat(hud.GetComponentsInChildren<Transform>(true)).Count(part => part.name.StartsWith("SkillsTracker"));
Console.WriteLine($"Unloaded: {left} toolbar, checkbox or status icon objects left; scroll view height {((RectTransform)dialog.GetComponentInChildren<ScrollRect>(true).transform).rect.height}.");

Skills.SkillType Skill(string name) => Enum.TryParse(name, true, out Skills.SkillType skill) && Enum.IsDefined(skill) && skill != Skills.SkillType.None
    ? skill : throw new ArgumentException($"unknown skill '{name}'");

Button[] Toolbar() => dialog.GetComponentsInChildren<Button>(true).Where(button => button.name.StartsWith("SkillsTrackerOption")).ToArray();

string Text(Transform parent, string name) => parent.Find(name).GetComponent<TMP_Text>().text;

void PrintDialog()
{
    foreach (Transform skillRow in dialog.m_listRoot)
    {
        var box = skillRow.GetComponentInChildren<Toggle>(true);
        Console.WriteLine($"{skillRow.name,-10} level {Text(skillRow.Find("LevelText"), "Level"),3}  {(box ? box.isOn ? "[x]" : "[ ]" : "(no checkbox)")}");
    }
    Console.WriteLine("Toolbar: " + string.Join(" | ", Toolbar().Select(button => button.GetComponentInChildren<TMP_Text>(true).text)));
}

void SwitchPlayer(string name)
{
    if (!players.TryGetValue(name, out var player)) players[name] = player = new GameObject(name).AddComponent<Player>();
    Player.m_localPlayer = player;
    Console.WriteLine($"Playing as {name}.");
}
