/*
 * Chooses a UI language from the device's system language, loads that language's strings from the
 * "LangTexts" XML resource into a static dictionary, writes them into the referenced labels and
 * swaps TextMeshPro fonts to the font set for the language. Start calls ChangeLanguage, which
 * assigns CurrentLanguage. The setter parses the XML through CreateContent and AddContent, which
 * fill the dictionary, fill the labels and raise OnLanguageChanged; Start then calls
 * UpdateCurrentFont. GetText reads the shared dictionary and returns a visible placeholder for
 * missing keys.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.IO;  // for StringReader
using System.Xml;
using TMPro;

public class MultiLanguageControl : MonoBehaviour 
{
    /// <summary>
    /// Set by the first instance to wake; a later instance destroys its own GameObject.
    /// </summary>
    public static MultiLanguageControl Instance;

	public delegate void LanguageChanged();  
	/// <summary>
	/// Raised at the end of each XML parse, after the static labels have been refilled.
	/// </summary>
	public static event LanguageChanged OnLanguageChanged;

    /// <summary>
    /// Font sets, one per language. UpdateCurrentFont picks one by languageType, and
    /// GetEquivalentFontMaterial searches every set to map materials between them.
    /// </summary>
    public List<TextMeshProFont> allFonts;
    private TextMeshProFont _currentFont;

	/// <summary>
	/// Static, so it is shared by every instance; it holds key to text for the current language
	/// only and is cleared before each parse.
	/// </summary>
	private static readonly IDictionary<string, string> _content = new Dictionary<string, string>();
	/// <summary>
	/// Set to true as soon as a parse starts, which stops lookups made during that parse from
	/// starting another one.
	/// </summary>
	private static bool _isContentCreated;
	
	public TextMeshProUGUI tapToStartText;
    public TextMeshProUGUI newMapUnlockedText, newMapOkText;
    public TextMeshProUGUI bonusTipText, earnedBonusTitle, bonusRaceAgainText, bonusNextRaceText;
    public TextMeshProUGUI rateUsTitle, dontRateButtonText, rateButtonText;
    public TextMeshProUGUI leaderboardText, tryAgainWithVideoText, tryAgainText, seasonCompletedText ,nextRaceText, returnToMainMenuText, waitingForOthersText;

	public TextMeshProUGUI mainMenuBonusText, mainMenuBonusTextUnderlay;
	public TextMeshProUGUI mainMenuBonusLevelText, mainMenuBonusLevelTextUnderlay;

	public TextMeshProUGUI loadingBonusText;
	public TextMeshProUGUI loadingBonusTitleUnderlay, loadingBonusTitle;
	public TextMeshProUGUI loadingBonusLevelTextUnderlay,loadingBonusLevelText;

	public TextMeshProUGUI bonusFinishTitleUnderlay, bonusFinishTitle;

	public TextMeshProUGUI bonusFinishLevelTextUnderlay, bonusFinishLevelText;

	public TextMeshProUGUI finalLapTextUnderlay, finalLapText;

	public TextMeshProUGUI finishUiWorldRecordText, finishUiPersonalRecordText;
	public TextMeshProUGUI selectedMapWorldRecordText, selectedMapPersonalRecordText, selectedMapPercentileText, selectedMapBreakRecordText;

	public TextMeshProUGUI recordFinishRaceTimeText, recordFinishWorldRecordText, recordFinishPersonalRecordText, 
						   recordFinishPercentileText, recordFinishPlayAgainText;

	public TextMeshProUGUI gamePlayLapText;
	public TextMeshProUGUI passSeasonText;

    private Languages _currentLanguage;

    public Languages CurrentLanguage
    {
        // Every assignment stores the language name under the "CurrentLang" PlayerPrefs key and
        // reparses the whole XML at once.
        set
        {
            _currentLanguage = value;
            PlayerPrefs.SetString("CurrentLang", _currentLanguage.ToString());
            CreateContent();
        }
        get { return _currentLanguage; }
    }

    private void Awake()
    {
	    // Destroy takes the whole GameObject with it, and the return leaves Instance pointing at
	    // the first copy.
	    if (Instance)
	    {
		    Destroy(this.gameObject);
		    return;
	    }
        Instance = this;
    }

    private void Start()
    {
        // The three Chinese system values all map to ZH, and any language not listed falls back to
        // EN.
        if (Application.systemLanguage == SystemLanguage.Turkish)
        {
            ChangeLanguage(Languages.TR);
        }
        else if (Application.systemLanguage == SystemLanguage.Russian)
        {
            ChangeLanguage(Languages.RU);
        }
        else if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
        {
            ChangeLanguage(Languages.ZH);
        }
        else if (Application.systemLanguage == SystemLanguage.Korean)
        {
            ChangeLanguage(Languages.KO);
        }
        else if (Application.systemLanguage == SystemLanguage.Japanese)
        {
            ChangeLanguage(Languages.JA);
        }
        else if (Application.systemLanguage == SystemLanguage.Portuguese)
        {
            ChangeLanguage(Languages.PT);
        }
        else if (Application.systemLanguage == SystemLanguage.German)
        {
            ChangeLanguage(Languages.DE);
        }
        else if (Application.systemLanguage == SystemLanguage.French)
        {
            ChangeLanguage(Languages.FR);
        }
        else if (Application.systemLanguage == SystemLanguage.Spanish)
        {
            ChangeLanguage(Languages.ES);
        }
        else if (Application.systemLanguage == SystemLanguage.Italian)
        {
            ChangeLanguage(Languages.IT);
        }
        else
        {
            ChangeLanguage(Languages.EN);
        }

        // UpdateCurrentFont is private and is called only here, so a later ChangeLanguage keeps
        // the font chosen at Start.
        UpdateCurrentFont();
    }

    private void UpdateCurrentFont()
    {
	    // On the first call previousFont is null, so any font found counts as a change. If Find
	    // also returns null, nothing is swapped.
	    TextMeshProFont previousFont = _currentFont;
        switch (CurrentLanguage)
        {
	        case Languages.EN:
	        case Languages.TR:
	        case Languages.PT:
	        case Languages.DE:
	        case Languages.FR:
	        case Languages.ES:
	        // Languages without a case of their own use this branch too; for example, IT ends up
	        // with the EN font set.
	        default:
		        _currentFont = allFonts.Find(font => font.languageType == Languages.EN);
		        break;
	        case Languages.RU:
		        _currentFont = allFonts.Find(font => font.languageType == Languages.RU);
		        break;
	        case Languages.ZH:
		        _currentFont = allFonts.Find(font => font.languageType == Languages.ZH);
		        break;
	        case Languages.JA:
		        _currentFont = allFonts.Find(font => font.languageType == Languages.JA);
		        break;
	        case Languages.KO:
		        _currentFont = allFonts.Find(font => font.languageType == Languages.KO);
		        break;
        }

        // Compares references, so fonts and labels are reapplied only when a different font set
        // was picked.
        if(_currentFont != previousFont)
        {
	        ChangeFontForAllTextsInScene();
	        SetStaticLabelTexts();
        }
    }

    public void ChangeFontForAllTextsInScene()
    {
	    TextMeshProUGUI[] allTexts = GameManager.FindObjectsOfTypeAll<TextMeshProUGUI>();
	    for (int i = 0; i < allTexts.Length; i++)
	    {
			// Texts already on the current font asset keep their material untouched.
			if(allTexts[i].font == _currentFont.fontAsset)
			{
				continue;
			}
			else
			{
				// The old material is read before the font is replaced so that it can be mapped to
				// the matching material of the new font.
				Material oldMat = allTexts[i].fontSharedMaterial;
				allTexts[i].font = _currentFont.fontAsset;
				allTexts[i].fontMaterial = GetEquivalentFontMaterial(oldMat, _currentFont);
			}
		}

		// The same swap for world-space TextMeshPro objects.
		TextMeshPro[] allWorldTexts = GameManager.FindObjectsOfTypeAll<TextMeshPro>();
		for (int i = 0; i < allWorldTexts.Length; i++)
		{
			if (allWorldTexts[i].font == _currentFont.fontAsset)
			{
				continue;
			}
			else
			{
				Material oldMat = allWorldTexts[i].fontSharedMaterial;
				allWorldTexts[i].font = _currentFont.fontAsset;
				allWorldTexts[i].fontMaterial = GetEquivalentFontMaterial(oldMat, _currentFont);
			}
		}
    }

	/// <summary>
	/// Applies the same swap to the given texts only; _currentFont must already have been set by
	/// UpdateCurrentFont.
	/// </summary>
	public void ChangeFontsForSelectedTextsInScene(TextMeshProUGUI[] selectedTexts)
	{
		for (int i = 0; i < selectedTexts.Length; i++)
		{
			if (selectedTexts[i].font == _currentFont.fontAsset)
			{
				continue;
			}
			else
			{
				Material oldMat = selectedTexts[i].fontSharedMaterial;
				selectedTexts[i].font = _currentFont.fontAsset;
				selectedTexts[i].fontMaterial = GetEquivalentFontMaterial(oldMat, _currentFont);
			}
		}
	}

	/// <summary>
	/// Finds which slot oldFontMaterial fills in any font set and returns the same slot from
	/// currentFont. For example, a text using the RU set's titleUnderlayFontMaterial gets the EN
	/// set's titleUnderlayFontMaterial when switching to EN. Sets are checked in list order and
	/// slots in the order below, so the first match wins. If nothing matches, the result is the
	/// default material.
	/// </summary>
	private Material GetEquivalentFontMaterial(Material oldFontMaterial, TextMeshProFont currentFont)
	{
		foreach (var allFont in allFonts)
		{
			if(allFont.defaultFontMaterial == oldFontMaterial)
			{
				return  currentFont.defaultFontMaterial;
			}
			else if (allFont.blackOutlineFontMaterial == oldFontMaterial)
			{
				return currentFont.blackOutlineFontMaterial;
			}else if (allFont.transparentOutline == oldFontMaterial)
			{
				return currentFont.transparentOutline;
			}else if (allFont.titleFontMaterial == oldFontMaterial)
			{
				return currentFont.titleFontMaterial;
			}else if (allFont.titleUnderlayFontMaterial == oldFontMaterial)
			{
				return currentFont.titleUnderlayFontMaterial;
			}else if (allFont.titleUnderlayBlueFontMaterial == oldFontMaterial)
			{
				return currentFont.titleUnderlayBlueFontMaterial;
			}else if (allFont.titleUnderlayBlackFontMaterial == oldFontMaterial)
			{
				return currentFont.titleUnderlayBlackFontMaterial;
			}
		}

		return currentFont.defaultFontMaterial;
	}

    public void ChangeLanguage(Languages lan)
    {
        // The setter's parse already fills the labels, and the next line fills them again.
        CurrentLanguage = lan;
	    SetStaticLabelTexts();
    }

    private void CreateContent()
    {
        XmlDocument xmlDoc = new XmlDocument();
        // With no resolver, external resources the XML refers to are not fetched.
        xmlDoc.XmlResolver = null;

        string stringFile = Resources.Load<TextAsset>("LangTexts").text;
        xmlDoc.Load(new StringReader(stringFile));

        if (xmlDoc == null)
        {
            Console.WriteLine("Couldnt Load Xml");
            return;
        }
        
        _content.Clear();
        // Must be set before AddContent, because AddContent fills the labels through GetText and
        // then Content, which would otherwise start another parse.
        _isContentCreated = true;

        // Expects the document's second child node, normally the root element after the XML
        // declaration, to have as its first child the element that holds the TextKey entries.
        XmlNode xNode = xmlDoc.ChildNodes.Item(1).ChildNodes.Item(0);
        AddContent(xNode);
    }

    /// <summary>
    /// Each TextKey's "name" attribute is the key. The text comes from the first child element
    /// whose local name equals the enum name, such as "RU". A key with no element for the language
    /// is left out, so GetText gives its fallback for it.
    /// </summary>
    private void AddContent(XmlNode xNode)
    {
        foreach (XmlNode node in xNode.ChildNodes)
        {
            if (node.LocalName == "TextKey")
            {
                string key = node.Attributes.GetNamedItem("name").Value;
                string value = String.Empty;
                foreach (XmlNode textNode in node)
                {
                    if (textNode.LocalName == _currentLanguage.ToString())
                    {
                        value = textNode.InnerText;

                        if (_content.ContainsKey(key))
                        {
							// ALERT if two content keys are the same
                            _content.Remove(key);
                            // A repeated key is replaced with a warning string and is not
                            // overwritten by the later text.
                            _content.Add(key, key + " has been found multiple times in the XML allowed only once!");

                            break;
                        }

                        // An empty entry is stored as a "No Text for ... found" message rather
                        // than an empty string.
                        _content.Add(key, String.IsNullOrEmpty(value) ? "No Text for " + key + " found" : value);

                        break;
                    }
                }
            }
        }

        SetStaticLabelTexts();
		OnLanguageChanged?.Invoke();
    }

    /// <summary>
    /// Every label field used here must be assigned in the inspector. Chained assignments give each
    /// underlay the same text as its label.
    /// </summary>
    private void SetStaticLabelTexts()
    {
        tapToStartText.text = GetText("tapToStart");
        newMapUnlockedText.text = GetText("newMapUnlocked");
        newMapOkText.text = GetText("ok");

        bonusTipText.text = GetText("collectCoins");
        earnedBonusTitle.text = GetText("youEarned");
        bonusRaceAgainText.text = GetText("playAgain");
        bonusNextRaceText.text = GetText("nextRace");

        rateUsTitle.text = GetText("rateUs");
        dontRateButtonText.text = GetText("dontRate");
        rateButtonText.text = GetText("rate");

        leaderboardText.text = GetText("leaderboard");
        tryAgainWithVideoText.text = GetText("raceAgain");
        tryAgainText.text = GetText("raceAgain");
        seasonCompletedText.text = GetText("seasonCompleted");
        nextRaceText.text = GetText("nextGame");
        returnToMainMenuText.text = GetText("exit");
        waitingForOthersText.text = GetText("waitingOthers");
        
        finalLapText.text = finalLapTextUnderlay.text = GetText("finalLap");
        // The "..." is appended here, not taken from the XML.
        loadingBonusText.text = GetText("loading") + "...";
        loadingBonusTitle.text = loadingBonusTitleUnderlay.text = GetText("bonus");
        loadingBonusLevelText.text = loadingBonusLevelTextUnderlay.text = GetText("level");
        bonusFinishTitle.text =  bonusFinishTitleUnderlay.text = GetText("bonus");
        bonusFinishLevelText.text = bonusFinishLevelTextUnderlay.text = GetText("level");
        mainMenuBonusText.text = mainMenuBonusTextUnderlay.text = GetText("bonus");
        mainMenuBonusLevelText.text = mainMenuBonusLevelTextUnderlay.text = GetText("level");

        finishUiWorldRecordText.text = GetText("worldRecord");
        finishUiPersonalRecordText.text = GetText("personalRecord");

        selectedMapWorldRecordText.text = GetText("worldRecord");
        selectedMapPersonalRecordText.text = GetText("personalRecord");
        selectedMapPercentileText.text = GetText("percentile");
        selectedMapBreakRecordText.text = GetText("breakRecord");

        recordFinishRaceTimeText.text = GetText("finishTime");
        recordFinishWorldRecordText.text = GetText("worldRecord");
        recordFinishPersonalRecordText.text = GetText("personalRecord");
        recordFinishPercentileText.text = GetText("percentile");
        recordFinishPlayAgainText.text = GetText("playAgain");

        gamePlayLapText.text = GetText("lap");
        passSeasonText.text = GetText("passSeasonsTo");
    }

    /// <summary>
    /// A missing key or an empty value returns the key tagged with the language. For example, "lap"
    /// missing for RU gives "lap[RU] No Text defined".
    /// </summary>
    public string GetText(string key)
    {
	    string retVal = "";
		Content.TryGetValue(key, out retVal);
		return String.IsNullOrEmpty(retVal) ? key + "[" + CurrentLanguage + "] No Text defined" : retVal;
    }

    private IDictionary<string, string> Content { 
	    get
	    {
		    // Texts load lazily the first time they are asked for. A file that yields no keys for
		    // the language is not reparsed, as the reparse would refill the labels and ask again.
		    if (_content == null || !_isContentCreated)
		    {
			    CreateContent();
		    }

		    return _content;
	    }
    }
}
