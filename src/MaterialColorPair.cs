/*
 * Asset that maps textures to colors. GetColorOfTexture returns the color of the first pair whose
 * texture equals the given one, or red when none does.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "Inventory/List", order = 1)]
public class MaterialColorPair : ScriptableObject
{
    public System.Collections.Generic.List<MatColorPair> colors;

    public Color GetColorOfTexture(Texture texture)
    {
        foreach (var pair in colors)
        {
            if (pair.texture == texture)
            {
                return pair.color;
            }
        }

        return Color.red;
    }
}

[System.Serializable]
public class MatColorPair
{
    public UnityEngine.Texture texture;
    public Color color;
}
