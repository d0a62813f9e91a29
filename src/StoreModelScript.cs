/*
 * Drives the character preview in the store: one of several CharacterBase children is shown at a
 * time, and idle or dance animations are played on whichever is active. A single shared material
 * receives the chosen skin texture.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreModelScript : MonoBehaviour
{
    public Material material;
    public List<CharacterBase> characters;
    
    private CharacterBase activeCharacter;

    private void Awake()
    {
        // Default until SetActiveCharacter is called; this requires the list to have at least one
        // entry.
        activeCharacter = characters[0];
    }

    /// <summary>
    /// Shows only characters whose id matches. If none match, all are hidden and activeCharacter
    /// keeps its previous value.
    /// </summary>
    public void SetActiveCharacter(int charId)
    {
        foreach (var character in characters)
        {
            var isActive = character.id == charId;
            character.gameObject.SetActive(isActive);
            if (isActive)
            {
                activeCharacter = character;
            }
        }
    }
    
    public void StopAnimation()
    {
        Animator anim = activeCharacter.GetAnim();
        anim.Play("Idle", 0, 0f);
    }
    
    public void SetCharacterTexture(Texture texture)
    {
        // Changes the material asset itself, so every renderer using this material shows the new
        // texture.
        material.mainTexture = texture;
        
    }
    
    public void PlayAnimation(int id)
    {
        Animator anim = activeCharacter.GetAnim();
        // The dance blend tree selects its clip from the DanceType parameter, so this is set
        // before the state is restarted from time 0 on layer 0.
        anim.SetFloat("DanceType", id);
        anim.Play("Dance Tree", 0, 0f);
    }
}
