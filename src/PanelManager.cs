using System.Collections.Generic;
using DWTD4;
using UnityEngine;

/// <summary>
/// Opens and closes the screens, indexed by PanelID. Screens with a NavMenuPanel are kept in the order
/// they were opened, which back navigation walks.
/// </summary>
public class PanelManager : MonoBehaviour
{
    public static PanelManager Instance { get; private set; }

    public Behaviour[] panels;
    public PopupWindowContainer popupController;

    readonly List<PanelID> history = new List<PanelID>();

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        EnableScreenInstant(PanelID.MainMenu);
    }

    GameObject Screen(PanelID id) => panels[(int)id].gameObject;

    public bool IsScreenEnabled(PanelID id) => Screen(id).activeSelf;

    public void EnableScreenInstant(PanelID id) => EnableScreen(id);

    public void EnableScreen(PanelID id)
    {
        Screen(id).SetActive(true);

        NavMenuPanel nav = Screen(id).GetComponent<NavMenuPanel>();
        if (nav)
        {
            int index = history.IndexOf(id);
            if (index >= 0)
                history.RemoveRange(index, history.Count - index);
            history.Add(id);

            Screen(PanelID.Nav).SetActive(true);
            Screen(PanelID.Currency).SetActive(true);
            PNL_Nav.Inst.Show(nav);
        }
    }

    public void DisableScreenInstant(PanelID id) => DisableScreen(id);

    public void DisableScreen(PanelID id)
    {
        Screen(id).SetActive(false);
        int index = history.LastIndexOf(id);
        if (index >= 0)
            history.RemoveAt(index);
    }

    /// <summary>
    /// The screen left stays in the back history; a screen without nav buttons hides the nav bar and
    /// counters.
    /// </summary>
    public void SwitchToScreen(PanelID from, PanelID to)
    {
        Screen(from).SetActive(false);
        EnableScreen(to);

        if (!Screen(to).GetComponent<NavMenuPanel>())
        {
            Screen(PanelID.Nav).SetActive(false);
            Screen(PanelID.Currency).SetActive(false);
        }
    }

    public PanelID PeekLastScreen() => history.Count > 0 ? history[history.Count - 1] : PanelID.MainMenu;

    public void NavigateBack()
    {
        PanelID top = history[history.Count - 1];
        history.RemoveAt(history.Count - 1);
        Screen(top).SetActive(false);
        EnableScreen(history[history.Count - 1]);
    }
}
