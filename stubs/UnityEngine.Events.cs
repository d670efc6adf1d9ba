// Stand-in for the Unity engine's event API (UnityEngine.Events): listeners called in the order they were added.
namespace UnityEngine.Events;

public delegate void UnityAction();

public delegate void UnityAction<T>(T value);

public class UnityEvent
{
    private UnityAction listeners;
    public void AddListener(UnityAction listener) => listeners += listener;
    public void Invoke() => listeners?.Invoke();
}

public class UnityEvent<T>
{
    private UnityAction<T> listeners;
    public void AddListener(UnityAction<T> listener) => listeners += listener;
    public void Invoke(T value) => listeners?.Invoke(value);
}
