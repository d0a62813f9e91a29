/*
 * Drives one character's visuals: Awake caches the Animator and the first SkinnedMeshRenderer
 * among the children, then hides the skull and crown icons. After that, callers toggle the step
 * and slide effect objects, the icons and the rank label, point the icons in a given direction,
 * and show or hide the whole character. SetActiveCharacter also applies a material to the cached
 * renderer.
 */
using UnityEngine;
using UnityEngine.Serialization;

public class CharacterBase : MonoBehaviour
{
    Animator anim;
    SkinnedMeshRenderer render;

    public int id;

    [SerializeField]
    private GameObject stepFx, slideFx, crown, skull;

    [SerializeField]
    private TMPro.TextMeshPro rankField;

    void Awake()
    {
        anim = GetComponent<Animator>();
        render = GetComponentInChildren<SkinnedMeshRenderer>();
        SetSkullState(false);
        SetCrownState(false);
    }

    public void SetStepState(bool state)
    {
        stepFx.SetActive(state);
    }

    public void SetSlideState(bool state)
    {
        slideFx.SetActive(state);
    }

    public void SetRankState(bool state)
    {
        rankField.gameObject.SetActive(state);
    }

    public void SetSkullState(bool state)
    {
        skull.SetActive(state);
    }

    public void SetCrownState(bool state)
    {
        crown.SetActive(state);
    }

    /// <summary>
    /// Turns the parent of the rank label rather than the label itself, so anything else under that
    /// parent turns with it.
    /// </summary>
    public void SetIconsDirection(Vector3 direction)
    {
        crown.transform.right = direction;
        skull.transform.right = direction;
        rankField.transform.parent.right = direction; 
    }

    public void UpdateRank(int rank)
    {
        rankField.text = rank.ToString();
    }

    public Animator GetAnim()
    {
        return anim;
    }

    public void SetDisableCharacter()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// If Awake has not run yet, activating the object runs it first, so render is cached before
    /// the material is assigned.
    /// </summary>
    public void SetActiveCharacter(Material playerMaterial)
    {
        gameObject.SetActive(true);
        render.material = playerMaterial;
    }
}
