/*
 * Specializes UiHookup for int values shown in Text, keyed by the coin and hint fields, each
 * written as its decimal string.
 */
using UnityEngine.UI;

public class IntField : UiHookup<IntField.DataField, Text, int>
{
    public enum DataField
    {
        TotalCoins,
        HintsAvailable
    }

    protected override void Apply(Text ui, int value) => ui.text = value.ToString();
}
