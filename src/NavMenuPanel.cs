using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The nav buttons a screen shows; PanelManager hands it to PNL_Nav when the screen opens.
/// </summary>
public class NavMenuPanel : MonoBehaviour
{
    public bool showPencilsButton;
    public bool showSettingsButton;
    public bool showCoinBoostButton;
    public bool showBackButton;
    public bool overrideBackButton;
    public UnityEvent backButtonEvent;
    public bool usePrevNavPanelOnBack;
}
