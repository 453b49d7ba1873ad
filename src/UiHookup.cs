using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A UI element that shows one data field. Elements register while enabled; UpdateUiElement writes the
/// value into each of them and keeps it for elements enabled later.
/// </summary>
public abstract class UiHookup<TField, TUi, TValue> : MonoBehaviour where TUi : Component
{
    public TField field;

    static Dictionary<TField, List<UiHookup<TField, TUi, TValue>>> elements = new Dictionary<TField, List<UiHookup<TField, TUi, TValue>>>();
    static Dictionary<TField, TValue> values = new Dictionary<TField, TValue>();

    protected abstract void Apply(TUi ui, TValue value);

    void OnEnable()
    {
        if (!elements.TryGetValue(field, out var list))
            elements[field] = list = new List<UiHookup<TField, TUi, TValue>>();
        list.Add(this);

        if (values.TryGetValue(field, out TValue value))
            Apply(GetComponent<TUi>(), value);
    }

    void OnDisable()
    {
        if (elements.TryGetValue(field, out var list))
            list.Remove(this);
    }

    public static void UpdateUiElement(TField field, TValue value)
    {
        values[field] = value;
        if (elements.TryGetValue(field, out var list))
            foreach (var element in list)
                element.Apply(element.GetComponent<TUi>(), value);
    }
}
