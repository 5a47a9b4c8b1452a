/*
 * Shakes the camera around the position it had when enabled and flashes a full-screen image white.
 * There is a 0.2 second shake at start, then a 0.4 second shake every 5 seconds, and two one-frame
 * flashes at about 3 and 3.6 seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraShake : MonoBehaviour
{

    // Transform of the camera to shake. Grabs the gameObject's transform
    // if null.
    public Transform camTransform;
    public Image fadeImage;
    private bool isFlash;

    // How long the object should shake for.
    private float shakeDuration = 0.2f;
    private float interval = 5f;
    private int flashFrames = 1;
    /// <summary>
    /// The first flash comes after 3 seconds, and later flashes follow 0.6 seconds apart.
    /// </summary>
    private float flashCountDown = 3f;
    private int flashTimes = 2;
    // Amplitude of the shake. A larger value shakes the camera harder.
    private float shakeAmount = 1.2f;
    private float decreaseFactor = 1.0f;

    private Vector3 originalPos;

    void Awake()
    {
        if (camTransform == null)
        {
            camTransform = GetComponent(typeof(Transform)) as Transform;
        }
    }

    void OnEnable()
    {
        originalPos = camTransform.localPosition;
    }

    void Update()
    {

        if (isFlash)
        {
            // A flash lasts flashFrames frames, after which the image turns fully transparent.
            flashFrames--;
            if (flashFrames == 0)
            {
                isFlash = false;
                flashFrames = 1;
                fadeImage.color = new Color(1, 1, 1, 0);
            }

        }
        float deltaTime = Time.deltaTime;
        if (shakeDuration > 0)
        {
            // Each frame picks a new random offset within shakeAmount. Once the time runs out, the
            // camera returns to originalPos.
            camTransform.localPosition = originalPos + Random.insideUnitSphere * shakeAmount;
            shakeDuration -= deltaTime * decreaseFactor;
        }
        else
        {
            shakeDuration = 0f;
            camTransform.localPosition = originalPos;
        }

        interval -= deltaTime;
        if (interval < 0)
        {
            shakeDuration = 0.4f;
            interval = 5f;
        }

        if (flashTimes > 0)
        {
            flashCountDown -= deltaTime;
            if (flashCountDown < 0)
            {
                flashCountDown = 0.6f;
                flashTimes--;
                fadeImage.color = Color.white;
                isFlash = true;
            }
        }
    }
}
