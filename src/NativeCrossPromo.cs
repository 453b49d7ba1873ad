using UnityEngine;
using UnityEngine.UI;
using ElvoTro;
using System.Runtime.InteropServices;

[RequireComponent(typeof(Image))]
public class NativeCrossPromo : MonoBehaviour
{
    [SerializeField]
    private Camera camera;
    [SerializeField]
    private float x;
    [SerializeField]
    private float y;
    [SerializeField]
    private float width;
    [SerializeField]
    private float height;
    [SerializeField]
    private float widthFactor;
    [SerializeField]
    private float heightFactor;
    [SerializeField]
    private float videoRatio = 1.2702702f;
    [SerializeField]
    private RectTransform rect;
    [SerializeField]
    private Image image;

    [Header("Canvas property")]
    [SerializeField]
    private Canvas canvas;
    [SerializeField]
    private RectTransform canvasTransform;
    [SerializeField]
    private Vector2 canvasSize;

#if UNITY_IOS
    [DllImport("__Internal")]
    private static extern void setVideoPosition(float x, float y, float width, float height);
#endif

#region Interface Method
    public static void InitNativeExpress(string slotId)
    {
    }
#endregion

    private void Awake()
    {
        ScreenOrientationChecker.OnScreenRotated += OnScreenRotate;

        if (!camera)
        {
            camera = Camera.main;
        }

        if (image == null)
        {
            image = GetComponent<Image>();
        }
        image.enabled = Application.isEditor;

        if (rect == null)
        {
            rect = GetComponent<RectTransform>();
        }

        if (canvasTransform == null)
        {
            canvas = GetComponentInParent<Canvas>();
            if (canvas)
            {
                canvasTransform = canvas.GetComponent<RectTransform>();
            }
            else
            {
                Debug.LogError("No valid canvas detected. Please put the cross promotion object under a valid canvas.");
            }
        }
    }

    void SetTransform()
    {
        width = rect.sizeDelta.x;
        height = width * videoRatio;
        rect.sizeDelta = new Vector2(width, height);

        canvasSize = canvasTransform.sizeDelta;
    
        widthFactor = width / canvasSize.x;
        heightFactor = height / canvasSize.y;

        // anchor position setting
        if (canvas.renderMode != RenderMode.ScreenSpaceOverlay)
        {
            Vector3 screenPosition = camera.WorldToScreenPoint(transform.position);
            x = screenPosition.x / Screen.width;
            y = screenPosition.y / Screen.height;
        }
        else
        {
            x = transform.position.x / Screen.width;
            y = transform.position.y / Screen.height;
        }

        if (canvas.renderMode == RenderMode.WorldSpace)
        {
            widthFactor = (width * canvasTransform.localScale.x * 100) / Screen.width;
            heightFactor = (height * canvasTransform.localScale.y * 100) / Screen.height;
            Debug.Log(Screen.width);
            Debug.Log(Screen.height);
        }
        else 
        {
            widthFactor = width / canvasSize.x;
            heightFactor = height / canvasSize.y;
        }
    }

    void Start()
    {

    }

    private void OnDestroy()
    {
        RecycleNativeExpress();

        ScreenOrientationChecker.OnScreenRotated -= OnScreenRotate;
    }

#region Interface Method
    // Show the native express
    public void ShowNativeExpress()
    {
        SetTransform();

        Debug.Log(string.Format("x:{0}, y:{1}, width:{2}, height:{3}", x, y, widthFactor, heightFactor));
    }

    void ResetPosition()
    {
        SetTransform();
    }

    // Remove the native express
    public void RecycleNativeExpress()
    {
    }
#endregion

#region Callback
    void OnScreenRotate(ScreenOrientation orientation)
    {
        ResetPosition();
    }
#endregion
}
