/*
 * Test screen that wires two buttons to show and recycle the cross-promo; both buttons and
 * crossPromo must be assigned, since Awake uses them unchecked.
 */
using UnityEngine;
using UnityEngine.UI;
using ElvoTro;

public class ValvalioAdsTest : MonoBehaviour
{
    [SerializeField]
    private NativeCrossPromo crossPromo;
    [SerializeField]
    private Button buttonShowNative;
    [SerializeField]
    private Button buttonHideNative;

    private void Awake()
    {
        buttonShowNative.onClick.AddListener(OnButtonShowNativeClick);
        buttonHideNative.onClick.AddListener(OnButtonHideNativeClick);
    }

    void OnButtonShowNativeClick()
    {
        crossPromo.ShowNativeExpress();
    }

    void OnButtonHideNativeClick()
    {
        crossPromo.RecycleNativeExpress();
    }
}
