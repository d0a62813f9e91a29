/*
 * Fills one leaderboard row with the rank, the player name, a crown in place of the rank number
 * for rank 1, and highlight colors for the local player.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LeaderboardItem : MonoBehaviour
{
    public TextMeshProUGUI rankText;
    public TextMeshProUGUI playerNameText;
    public Image crownImage;

    public Color firstPlayerBgColor;
    public Color defaultBgColor;
    public Color firstPlayerNameColor;
    public Color defaultNameColor;


    private Image _bgImage;

    private void Awake()
    {
        _bgImage = GetComponent<Image>();
    }

    public void SetItem(int rank, string username, bool isMyPlayer)
    {
        rankText.text = $"{rank}.";
        playerNameText.text = username;

        crownImage.gameObject.SetActive(rank == 1);
        rankText.gameObject.SetActive(rank != 1);

        // The firstPlayer colors are chosen by isMyPlayer, not by rank, so rank 1 gets the crown
        // but not these colors unless it is the local player.
        _bgImage.color = isMyPlayer ? firstPlayerBgColor : defaultBgColor;
        playerNameText.color = isMyPlayer ? firstPlayerNameColor : defaultNameColor;
    }
}
