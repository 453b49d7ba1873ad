/*
 * Looks up the string whose id is the LocIDs name of csvLineNo. It picks simplified or traditional
 * Chinese by system language and English otherwise, then fills in substitute strings with
 * string.Format when any are set. Setting the line number always refreshes; setting substitutes
 * refreshes only when asked.
 */
using DWTD4;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Writes a string of the shipped strings file, in the system language, into its Text.
/// </summary>
[RequireComponent(typeof(Text))]
public class UILocLabelText : MonoBehaviour
{
    public int csvLineNo;

    string[] substituteStrings = new string[0];

    public void SetCSVLineNo(int lineNo)
    {
        csvLineNo = lineNo;
        Refresh();
    }

    public void SetSubstituteStrings(string[] strings, bool refresh)
    {
        substituteStrings = strings;
        if (refresh)
            Refresh();
    }

    void Refresh()
    {
        // The strings table is loaded once, on the first refresh of any label.
        if (Loc_StringsStats.statsById == null)
            Loc_StringsStats.ReadFromString(Resources.Load<TextAsset>("Loc_Strings").text);

        Loc_StringsStats.Loc_StringsStat stat = Loc_StringsStats.statsById[((LocIDs)csvLineNo).ToString()];
        string format = Application.systemLanguage == SystemLanguage.ChineseSimplified ? stat.sIMPLIFIED_CHINESE
            : Application.systemLanguage == SystemLanguage.ChineseTraditional ? stat.tRADITIONAL_CHINESE
            : stat.eNGLISH;
        GetComponent<Text>().text = substituteStrings.Length > 0 ? string.Format(format, substituteStrings) : format;
    }
}
