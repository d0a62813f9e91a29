/*
 * Applies the visual theme of the level by writing textures and colors into shared materials from
 * a list of theme entries, in either an older textured style or a newer color-based style. A
 * single index walks through whichever list is used, so repeated calls cycle themes. It also
 * chooses which of three background planes is visible. Start picks the style from
 * FirebaseController.NewTheme and the background from FirebaseController.BackgroundType;
 * SettingsManager calls these methods again at runtime through the static instance.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LevelTheme
{
    public Texture sideTexture;
    public Texture groundTexture;
    public Texture bgTexture;
    public Color onlyOneColor;
    public Color gradientTopColor;
    public Color gradientBottomColor;
}

[System.Serializable]
public class LevelNewTheme
{
    public Color groundColor;
    public Color sideLineColor;
    public Color capsuleColor;
    
    public Texture bgTexture;
    public Color onlyOneColor;
    public Color gradientTopColor;
    public Color gradientBottomColor;
}

public class ThemeManager : MonoBehaviour
{
    public GameObject bgPlaneTileTexture;
    public GameObject bgPlaneOneColor;
    public GameObject bgPlaneGradinet;
    
    public List<LevelTheme> themes;
    /// <summary>
    /// Shared by ChangeTheme and ChangeNewTheme, so switching style continues from the same
    /// position instead of restarting.
    /// </summary>
    private int themeIndex = 0;
    public Material sideMaterial;
    public Material groundMaterial;
    public Material bgMaterialTileTexture;
    public Material bgMaterialOneColor;
    public Material bgMaterialGradient;
    
    public static ThemeManager instance;
    
    public List<LevelNewTheme> newThemes;
    public Material newGroundMaterial;
    public Material newSideLineMaterial;
    public Material newCapsuleMaterial;
    public Material newBgMaterialTileTexture;
    public Material newBgMaterialOneColor;
    public Material newBgMaterialGradient;
    
    public int fakeIndex;

    public bool randomBG;
    
    public List<Sprite> greenArrows;
    public List<Sprite> blueArrows;
    public List<Sprite> redArrows;
    
    void Awake()
    {
        instance = this;
        randomBG = false;
    }

    public void ChangeBackgroundType(int type)
    {
        // A custom background chosen in settings takes priority, so automatic background changes
        // are skipped.
        if (SettingsManager.instance != null && SettingsManager.instance.useCustomBG){
            return;
        }
        
        if (type == 0){
            bgPlaneTileTexture.SetActive(true);
            bgPlaneOneColor.SetActive(false);
            bgPlaneGradinet.SetActive(false);
        }
        else if (type == 1){
            bgPlaneTileTexture.SetActive(false);
            bgPlaneOneColor.SetActive(true);
            bgPlaneGradinet.SetActive(false);
        }
        else if (type == 2)
        {
            bgPlaneTileTexture.SetActive(false);
            bgPlaneOneColor.SetActive(false);
            bgPlaneGradinet.SetActive(true);
        }
        else
        {
            // Any value other than 0, 1 or 2 picks a random plane; Random.Range with int bounds
            // never returns 3.
            randomBG = true;
            int index = Random.Range(0, 3);
            bgPlaneTileTexture.SetActive(index == 0);
            bgPlaneOneColor.SetActive(index == 1);
            bgPlaneGradinet.SetActive(index == 2);
        }
    }

    void Start()
    {
        if (FirebaseController.NewTheme)
        {
            ChangeNewTheme();
        }
        else
        {
            ChangeTheme();
        }

        ChangeBackgroundType(FirebaseController.BackgroundType);
    }

    public void ChangeTheme()
    {
        // The modulo makes the index cycle: with 3 themes, the fifth call (index 4) uses theme 1.
        LevelTheme obj = themes[themeIndex % themes.Count];
        sideMaterial.mainTexture = obj.sideTexture;
        groundMaterial.mainTexture = obj.groundTexture;
        bgMaterialTileTexture.mainTexture = obj.bgTexture;
        // All four shader colors get the same value, so the gradient shader draws a flat color.
        bgMaterialOneColor.SetColor("_OverTopColor", obj.onlyOneColor);
        bgMaterialOneColor.SetColor("_GradientTopColor", obj.onlyOneColor);
        bgMaterialOneColor.SetColor("_GradientBottomColor", obj.onlyOneColor);
        bgMaterialOneColor.SetColor("_BelowBottomColor", obj.onlyOneColor);
        // Top color fills the over-top and top stops and bottom color fills the lower two, giving
        // a two-tone gradient.
        bgMaterialGradient.SetColor("_OverTopColor", obj.gradientTopColor);
        bgMaterialGradient.SetColor("_GradientTopColor", obj.gradientTopColor);
        bgMaterialGradient.SetColor("_GradientBottomColor", obj.gradientBottomColor);
        bgMaterialGradient.SetColor("_BelowBottomColor", obj.gradientBottomColor);
        themeIndex++;
    }
    
    public void ChangeNewTheme()
    {
        // The new style sets plain material colors instead of textures for ground, side lines and
        // capsules.
        LevelNewTheme obj = newThemes[themeIndex % newThemes.Count];
        
        newGroundMaterial.color = obj.groundColor;
        newSideLineMaterial.color = obj.sideLineColor;
        newCapsuleMaterial.color = obj.capsuleColor;
        newBgMaterialTileTexture.mainTexture = obj.bgTexture;
        
        newBgMaterialOneColor.SetColor("_OverTopColor", obj.onlyOneColor);
        newBgMaterialOneColor.SetColor("_GradientTopColor", obj.onlyOneColor);
        newBgMaterialOneColor.SetColor("_GradientBottomColor", obj.onlyOneColor);
        newBgMaterialOneColor.SetColor("_BelowBottomColor", obj.onlyOneColor);
        
        newBgMaterialGradient.SetColor("_OverTopColor", obj.gradientTopColor);
        newBgMaterialGradient.SetColor("_GradientTopColor", obj.gradientTopColor);
        newBgMaterialGradient.SetColor("_GradientBottomColor", obj.gradientBottomColor);
        newBgMaterialGradient.SetColor("_BelowBottomColor", obj.gradientBottomColor);
        
        themeIndex++;
    }
}
