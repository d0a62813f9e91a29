/*
 * Reskins the AI racers whenever a search starts. Each AI material gets a random texture from
 * either the skin pool or the colour pool. The pool is chosen by a season-based chance, and the
 * texture must differ from the player's t-shirt and from every other AI. GetCharacterId uses the
 * same chance to choose between character 0 and a special one. The static instance is set in
 * Awake, so the last instance to wake is the one exposed.
 */
using System.Collections.Generic;
using GameUI;
using UnityEngine;

public class AiSkinManager : MonoBehaviour
{
    [SerializeField] 
    private List<Material> aiMaterials = new List<Material>();
    [SerializeField] 
    private List<Texture> skins = new List<Texture>();
    [SerializeField] 
    private List<Texture> colors = new List<Texture>();
    public MaterialColorPair materialColorPair;

    private const int MAXCHARACTERCOUNT = 4;
    
    public static AiSkinManager instance;
    
    void Awake() {
        instance = this;
    }
    
    void Start()
    {
        GameManager.LevelCreatedEvent += OnLevelCreate;
        GameManager.StartSearchingEvent += GameManager_StartSearchingEvent;
    }

    void OnDestroy()
    {
        GameManager.LevelCreatedEvent -= OnLevelCreate;
        GameManager.StartSearchingEvent -= GameManager_StartSearchingEvent;
    }

    void OnLevelCreate(Level newLevel)
    {
    }

    void GameManager_StartSearchingEvent()
    {
        GenerateRandomSkins();
    }

    void GenerateRandomSkins()
    {
        var tshirtInUse = StoreManager.Instance.TshirtInUse();
        var materials = new List<Texture>();
        
        // Each material gets a distinct texture, never the one the player wears. Skin or colour is
        // chosen per material with chance (GetSkinChance() + 1) / 101.
        for (int i = 0, len = aiMaterials.Count; i < len; i++)
        {
            var rand = Random.Range(0, 101);
            if (GetSkinChance() >= rand)
            {
                var isFound = false;
                var newTexture = GetRandomSkin();
                // Draws until an acceptable texture turns up. It ends only if the pool holds
                // enough textures other than the player's t-shirt for every material that draws
                // from it.
                while (!isFound)
                {
                    if (newTexture != tshirtInUse && !CheckItemInList(materials, newTexture))
                    {
                        materials.Add(newTexture);
                        isFound = true;
                    }
                    newTexture = GetRandomSkin();
                }
            }
            else
            {
                var isFound = false;
                var newTexture = GetRandomColor();
                while (!isFound)
                {
                    if (newTexture != tshirtInUse && !CheckItemInList(materials, newTexture))
                    {
                        materials.Add(newTexture);
                        isFound = true;
                    }
                    newTexture = GetRandomColor();
                }
            }
        }

        // materials holds one texture per aiMaterials entry in the same order, so index i matches.
        for (int i = 0; i < materials.Count; i++)
        {
            aiMaterials[i].mainTexture = materials[i];
        }
    }

    public int GetCharacterId()
    {
        var rand = Random.Range(0, 101);
        if (GetSkinChance() >= rand)
        {
            // The integer Range excludes its upper bound, so a special character ID is 1, 2 or 3.
            return Random.Range(1, MAXCHARACTERCOUNT);
        }

        return 0;
    }

    /// <summary>
    /// Returns as soon as the first equal texture is found.
    /// </summary>
    private bool CheckItemInList(List<Texture> list, Texture newTexture)
    {
        bool isInList = false;
        foreach (var item in list)
        {
            if (item == newTexture)
            {
                isInList = true;
                break;
            }
                    
        }

        return isInList;
    }

    private Texture GetRandomSkin()
    {
        var index = Random.Range(0, skins.Count);
        return skins[index];
    }
    
    private Texture GetRandomColor()
    {
        var index = Random.Range(0, colors.Count);
        return colors[index];
    }

    /// <summary>
    /// Every roll from 0 up to the chance counts as a hit, so a chance of 0 still succeeds on a
    /// roll of 0 (1 in 101). Season 6 and later give 25, so 26 in 101.
    /// </summary>
    private int GetSkinChance()
    {
        var chance = 0;
        int season = SeasonManager.CurrentSeason;
        
        if (season < 3)
        {
            chance = 0;
        }
        else if (season < 4)
        {
            chance = 10;
        }
        else if (season < 5)
        {
            chance = 15;
        }
        else if (season < 6)
        {
            chance = 20;
        }
        else if (season < 7)
        {
            chance = 25;
        }
        else
        {
            chance = 25;
        }

        return chance;
    }
}
