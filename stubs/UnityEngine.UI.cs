// Stand-in for the Unity engine's UI components (UnityEngine.UI): plain state, with the events that a click fires.
using UnityEngine.Events;

namespace UnityEngine.UI;

public class Graphic : MonoBehaviour
{
    public Color color = new(1, 1, 1);
    public bool raycastTarget = true;
    public RectTransform rectTransform => (RectTransform)transform;
}

public class Image : Graphic
{
    public enum Type { Simple, Sliced }

    public Sprite sprite;
    public Type type;
}

public class Selectable : MonoBehaviour
{
    public enum Transition { None, ColorTint, SpriteSwap, Animation }

    public Transition transition = Transition.ColorTint;
    public ColorBlock colors;
    public SpriteState spriteState;
    public Graphic targetGraphic;
    public Image image => targetGraphic as Image;
}

public struct ColorBlock { }

public struct SpriteState { }

public class Button : Selectable
{
    public UnityEvent onClick = new();
}

public class Toggle : Selectable
{
    private bool on;
    public UnityEvent<bool> onValueChanged = new();

    public bool isOn
    {
        get => on;
        set
        {
            if (on == value) return;
            on = value;
            onValueChanged.Invoke(value);
        }
    }

    public void SetIsOnWithoutNotify(bool value) => on = value;
}

public class ScrollRect : MonoBehaviour { }

public class Scrollbar : Selectable { }
