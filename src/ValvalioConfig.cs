/*
 * Asset holding the SDK app info and ad slot ids, created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ValvalioConfig", menuName = ("Valvalio Config"))]
public class ValvalioConfig : ScriptableObject
{
    public string appInfo;

    [Header("Advertisement Info")]
    public string splashId;
    public string[] interstitialIds;
    public string bannerId;
    public string nativeExpressId;
}
