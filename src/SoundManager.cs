/*
 * Creates and destroys music and sound-effect objects according to two on/off flags. Each sound is
 * an AudioSource taken from a freshly instantiated prefab, and turning a sound off destroys that
 * object. Start publishes the static Instance, restores the saved swipe/tap choice, starts the
 * background track and creates the menu effects. BoardSetup, StartGameMusic, StopBeat,
 * StopGameMusic and DestroyBoardFx then swap tracks and board effects as play moves on. Button
 * images show state by color: light means on, dark means off.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundManager : MonoBehaviour
{
    public GameObject prefabBeat;
    public GameObject prefabChat;
    public GameObject prefabDialog;
    public GameObject prefabFire;
    public GameObject prefabGame;
    public GameObject prefabGuncock;
    public GameObject prefabLongshot;
    public GameObject prefabMove;
    public GameObject prefabNo;
    public GameObject prefabPm;
    public GameObject prefabPowerful;
    public GameObject prefabYes;

    public Image btnMusic;
    public Image btnFx;
    public Image btnSwipe;
    public Image btnTap;

    /// <summary>
    /// Saved under the PlayerPrefs key "isSwipe" as 1 or 0; stays false (tap) when the key is
    /// missing.
    /// </summary>
    bool isSwipe = false;

    /// <summary>
    /// Copied from btnMusic's color at Start, so that image's original tint becomes the "off" color
    /// for all four buttons.
    /// </summary>
    Color darkColor;
    Color lightColor;

    #region Bools

    /// <summary>
    /// Both flags are set to true on every Start and are not saved between runs.
    /// </summary>
    bool isMusic;
    bool isFx;

    #endregion

    #region AudioSources

    AudioSource Beat;
    AudioSource Chat;
    AudioSource Dialog;
    AudioSource Fire;
    AudioSource Game;
    AudioSource Guncock;
    AudioSource Longshot;
    AudioSource Move;
    AudioSource No;
    AudioSource Pm;
    AudioSource Powerful;
    AudioSource Yes;

    #endregion

    #region Singleton
    /// <summary>
    /// Assigned in Start rather than Awake, so it stays null until this object's Start has run.
    /// </summary>
    public static SoundManager Instance { get; set; }

    void Start()
    {
        Instance = this;

        // Must be read before the next lines overwrite btnMusic's color.
        darkColor = btnMusic.color;
        lightColor = Color.white;      
        btnMusic.color = lightColor;
        isMusic = true;
        isFx = true;

        if ((PlayerPrefs.HasKey("isSwipe")) && (PlayerPrefs.GetInt("isSwipe") == 1))
        {
            isSwipe = true;
        }
        if (isSwipe) 
        {
            btnSwipe.color = lightColor;
            btnTap.color = darkColor; 
        }
        else
        {
            btnSwipe.color = darkColor;
            btnTap.color = lightColor; 
        }

        TogglePowerful();       
        InstantiateNonBoardFx();
    }
    #endregion

    #region Toggles

    public void ToggleMusic()
    {
        isMusic = !isMusic;

        if (isMusic) { btnMusic.color = lightColor; }
        else { btnMusic.color = darkColor; }
        TogglePowerful();
    }

    /// <summary>
    /// For example, ToggleSwipeTap(false) sets isSwipe to true, lights the swipe button, darkens
    /// tap and stores 1.
    /// </summary>
    public void ToggleSwipeTap(bool isTap)
    {
        isSwipe = !isTap;

        if (isSwipe)
        {
            btnSwipe.color = lightColor;
            btnTap.color = darkColor;
            PlayerPrefs.SetInt("isSwipe", 1);
        }
        else
        {
            btnSwipe.color = darkColor;
            btnTap.color = lightColor;
            PlayerPrefs.SetInt("isSwipe", 0);
        }
    }

    /// <summary>
    /// Called after isMusic changes, so it follows the new value: on creates and plays a new
    /// background object, off stops and destroys the current one.
    /// </summary>
    void TogglePowerful()
    {
        if (isMusic)
        {
            Powerful = Instantiate(prefabPowerful).GetComponent<AudioSource>();
            Powerful.Play();
        }
        else 
        {
            Powerful.Stop();
            Destroy(Powerful.gameObject);
        }
    }

    public void ToggleFx()
    {
        isFx = !isFx;

        if (isFx)
        {
            InstantiateNonBoardFx();
            btnFx.color = lightColor;
        }
        else
        {  
            DestroyNonBoardFx();
            btnFx.color = darkColor;
        }
    }
    #endregion

    #region Board
    /// <summary>
    /// The background track is only stopped here, not destroyed, so PlayPowerful can restart it
    /// later.
    /// </summary>
    public void BoardSetup()
    {
        if (isMusic)
        {
            Powerful.Stop();
            Beat = Instantiate(prefabBeat).GetComponent<AudioSource>();
            Beat.Play();
        }
        if (isFx)
        {
            // Move exists only when effects were on at this point, which is why PlayMove checks it
            // for null.
            Move = Instantiate(prefabMove).GetComponent<AudioSource>();
        }
    }
    #endregion

    #region Game

    /// <summary>
    /// The beat is removed first so it does not overlap the game track; Fire and Pm are created
    /// only here.
    /// </summary>
    public void StartGameMusic()
    {
        StopBeat();
        if (isMusic)
        {
            Game = Instantiate(prefabGame).GetComponent<AudioSource>();
            Game.Play();
        }
        if (isFx)
        {
            Fire = Instantiate(prefabFire).GetComponent<AudioSource>();
            Pm = Instantiate(prefabPm).GetComponent<AudioSource>();
        }
    }

    public void StopGameMusic()
    {
        // Game exists only if StartGameMusic ran with music on.
        if (Game != null)
        {
            Game.Stop();
            Destroy(Game.gameObject);
        }
    }

    public void StopBeat()
    {
        if (Beat != null)
        {
            Beat.Stop();
            Destroy(Beat.gameObject);
        }
    }
    #endregion

    #region FX

    /// <summary>
    /// Runs at Start and whenever effects are switched back on; DestroyNonBoardFx removes these
    /// objects again, so their Play methods depend on the isFx check.
    /// </summary>
    void InstantiateNonBoardFx()
    {
        Chat = Instantiate(prefabChat).GetComponent<AudioSource>();
        Dialog = Instantiate(prefabDialog).GetComponent<AudioSource>();
        Guncock = Instantiate(prefabGuncock).GetComponent<AudioSource>();
        Longshot = Instantiate(prefabLongshot).GetComponent<AudioSource>();
        No = Instantiate(prefabNo).GetComponent<AudioSource>();       
        Yes = Instantiate(prefabYes).GetComponent<AudioSource>();  
    }

    /// <summary>
    /// When effects are off, nothing is destroyed here.
    /// </summary>
    public void DestroyBoardFx()
    {
        if (isFx)
        {
            // Move exists only if BoardSetup ran with effects on, Fire and Pm only after
            // StartGameMusic with effects on.
            if (Move != null)
            {
                Destroy(Move.gameObject);
            }
            if (Fire != null)
            {
                Destroy(Fire.gameObject);
            }
            if (Pm != null)
            {
                Destroy(Pm.gameObject);
            }
        }
    }

    void DestroyNonBoardFx()
    {
        Destroy(Chat.gameObject);
        Destroy(Dialog.gameObject);
        Destroy(Guncock.gameObject);
        Destroy(Longshot.gameObject);
        Destroy(No.gameObject);       
        Destroy(Yes.gameObject); 
    }

    public void PlayChat()
    {
        if (isFx)
        {
            Chat.Play();
        }
    }

    public void PlayDialog()
    {
        if (isFx)
        {
            Dialog.Play();
        }
    }

    public void PlayGuncock()
    {
        if (isFx)
        {
            Guncock.Play();
        }
    }

    public void PlayLongshot()
    {
        if (isFx)
        {
            Longshot.Play();
        }
    }

    public void PlayNo()
    {
        if (isFx)
        {
            No.Play();
        }
    }

    public void PlayYes()
    {
        if (isFx)
        {
            Yes.Play();
        }
    }

    /// <summary>
    /// Unlike the menu effects, Fire, Move and Pm also need a null check, since they exist only
    /// after board or game setup.
    /// </summary>
    public void PlayFire()
    {
        if (isFx && Fire != null)
        {
            Fire.Play();
        }
    }

    public void PlayMove()
    {
        if (isFx && Move != null)
        {
            Move.Play();
        }
    }

    public void PlayPm()
    {
        if (isFx && Pm != null)
        {
            Pm.Play();
        }
    }
    #endregion

    #region Background
    /// <summary>
    /// Restarts the background track that BoardSetup stopped.
    /// </summary>
    public void PlayPowerful()
    {
        if (isMusic)
        {
            Powerful.Play();
        }
    }
    #endregion

    public void OpenBrowser(string link)
    {
        Application.OpenURL(link);
    }
}
