using UnityEngine.UI;

/// <summary>
/// Writes a string data field straight into a Text.
/// </summary>
public class TextField : UiHookup<TextField.DataField, Text, string>
{
    public enum DataField
    {
        TotalStars
    }

    protected override void Apply(Text ui, string value) => ui.text = value;
}
