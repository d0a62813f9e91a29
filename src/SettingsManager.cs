/*
 * Holds the flags and handlers behind a settings panel, mostly UI toggle callbacks that store a
 * bool for other scripts to read through the static instance. Some handlers also push changes
 * straight into GameManager, ThemeManager, FirebaseController or the main camera. It also steps
 * through GameManager's marketing levels and shows the chosen map number. Awake publishes the
 * instance and Start reads the marketing level count and then calls
 * GameManager.CombineMarketingLevelsAndNormalLevels.
 */
using UnityEngine;
using TMPro;

public class SettingsManager : MonoBehaviour
{
    public static SettingsManager instance;
    public bool useCustomMap = false;
    public TextMeshProUGUI distanceText;
    public bool useCustomTheme = false;
    public bool useProps = false;
    public bool useCustomBG = false;
    public bool showEliminatePlayer = false;
    public bool showShadow = false;
    public bool showIndicator = false;

    public bool useMarketingMaps = false;
    public TextMeshProUGUI aiLevelText;

    public TextMeshProUGUI marketingMapText;
    public int marketingMapID;
    public int marketingLevelCount;

    /// <summary>
    /// Counts calls to ChangeBG, so successive calls cycle through the three background planes.
    /// </summary>
    private int bgIndex;

    public bool isOnePlayer = false;

    /// <summary>
    /// Wraps forward: with 3 levels, ID 2 goes back to 0. The label shows the ID plus 1.
    /// </summary>
    public void GoToNextMarketingMap()
    {
        marketingMapID++;
        marketingMapID %= marketingLevelCount;
        marketingMapText.text = "Map " + (marketingMapID + 1);
    }
    
    /// <summary>
    /// Unlike the forward step, this clamps at 0 instead of wrapping to the last map.
    /// </summary>
    public void GoToPrevMarketingMap()
    {
        marketingMapID--;
        if (marketingMapID < 0)
        {
            marketingMapID = 0;
        }
        marketingMapText.text = "Map " + (marketingMapID + 1);
    }

    /// <summary>
    /// Refreshes the AI level label every time the panel is enabled, not just once.
    /// </summary>
    private void OnEnable()
    {
        aiLevelText.text = "AI Level: " + AILevels.Instance().CurrentAILevel;
    }
    
    void Awake()
    {
        // ThemeManager.ChangeBackgroundType reads this instance, so it must be set before
        // ThemeManager.Start runs.
        instance = this;
        marketingMapID = 0;
    }
    
    void Start()
    {
        // Cached here because GoToNextMarketingMap takes the modulo of this count.
        marketingLevelCount = GameManager.Instance.marketingLevels.Count;
        marketingMapText.text = "Map " + (marketingMapID + 1);
        GameManager.Instance.CombineMarketingLevelsAndNormalLevels();
    }

    public void ChangeCustomMapStatus(bool isOn)
    {
        useCustomMap = isOn;
    }

    public void ChangeCustomMarketingMapStatus(bool isOn)
    {
        useMarketingMaps = isOn;
        // Turning marketing maps on also clears the custom background flag, so
        // ThemeManager.ChangeBackgroundType is no longer skipped.
        if (useMarketingMaps)
        {
            useCustomBG = false;
        }
    }

    public void ChangeCameraDistance(float value)
    {
        distanceText.text = "Camera distance: " + value;
        // Assumes the main camera carries a CameraFollower component.
        Camera.main.gameObject.GetComponent<CameraFollower>().ChangeZDistance(value);
    }

    public void ChangeCustomThemeStatus(bool isOn)
    {
        useCustomTheme = isOn;
    }

    public void ChangeCustomBGStatus(bool isOn)
    {
        useCustomBG = isOn;
    }
    
    public void ChangeUsePropsStatus(bool isOn)
    {
        useProps = isOn;
    }
    
    public void ChangeEliminatePlayerStatus(bool isOn)
    {
        showEliminatePlayer = isOn;
    }
    
    public void ChangeShadowStatus(bool isOn)
    {
        showShadow = isOn;
        GameManager.Instance.lightSource.shadows = isOn? LightShadows.Soft: LightShadows.None;
    }
    
    public void ChangeGameMode(bool isOn)
    {
        if (isOn)
        {
            // Both current and default modes are overwritten, so the choice persists whenever the
            // game resets to its default mode.
            GameManager.Instance.gameMode = GameManager.GameMode.battleRoyale;
            GameManager.Instance.defaultGameMode = GameManager.Instance.gameMode;
        }
        else
        {
            GameManager.Instance.gameMode = GameManager.GameMode.fixedLap;
            GameManager.Instance.defaultGameMode = GameManager.Instance.gameMode;
        }
    }
    
    public void ChangeOldTheme(bool isOn)
    {
        // The toggle is inverted: on means the old theme, so NewTheme is set to false.
        FirebaseController.NewTheme = !isOn;
    }
    
    public void ChangeIndicatorStatus(bool isOn)
    {
        showIndicator = isOn;
    }

    public void ChangeTheme()
    {
        if (FirebaseController.NewTheme)
        {
            ThemeManager.instance.ChangeNewTheme();
        }
        else
        {
            ThemeManager.instance.ChangeTheme();
        }
    }

    public void ChangeBG()
    {
        // Cycles 0 to tile texture, 1 to single color and 2 to gradient, keeping exactly one plane
        // active. The counter advances after applying, so the first call shows the tile texture.
        int index = bgIndex % 3;
        if (index == 0){
            ThemeManager.instance.bgPlaneTileTexture.SetActive(true);
            ThemeManager.instance.bgPlaneOneColor.SetActive(false);
            ThemeManager.instance.bgPlaneGradinet.SetActive(false);
        }
        else if (index == 1){
            ThemeManager.instance.bgPlaneTileTexture.SetActive(false);
            ThemeManager.instance.bgPlaneOneColor.SetActive(true);
            ThemeManager.instance.bgPlaneGradinet.SetActive(false);
        }
        else if (index == 2)
        {
            ThemeManager.instance.bgPlaneTileTexture.SetActive(false);
            ThemeManager.instance.bgPlaneOneColor.SetActive(false);
            ThemeManager.instance.bgPlaneGradinet.SetActive(true);
        }

        bgIndex++;
    }
    
    public void OnePlayerToggle(bool isOn)
    {
        isOnePlayer = isOn;
        if (isOn)
        {
            GameManager.Instance.activePlayerCount = 1;
        }
        else
        {
            // Turning single-player off restores the player count for the current mode: 5 for
            // fixed-lap, or the battle royale count from FirebaseController.
            if (GameManager.Instance.gameMode == GameManager.GameMode.fixedLap)
            {
                GameManager.Instance.activePlayerCount = 5;
            }
            else
            {
                GameManager.Instance.activePlayerCount =  FirebaseController.BattleRoyalePlayerCount;
            }
        }
    }
}
