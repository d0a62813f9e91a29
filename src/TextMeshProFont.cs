/*
 * Serializable bundle of one language's TextMeshPro font asset and the materials used for its text
 * styles, such as outline and underlay variants.
 */
using System;
using UnityEngine;
using TMPro;

[System.Serializable]
public class TextMeshProFont  
{
    public Languages languageType;
    public TMP_FontAsset fontAsset;

    public Material defaultFontMaterial;
    public Material blackOutlineFontMaterial;
    public Material titleFontMaterial;
    public Material titleUnderlayFontMaterial;
    public Material titleUnderlayBlackFontMaterial;
    public Material titleUnderlayBlueFontMaterial;
    public Material transparentOutline;


}
