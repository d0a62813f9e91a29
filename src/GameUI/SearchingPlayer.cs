/*
 * Shows one player on the matchmaking screen. SetPlayer passes the name to the Controller, shows
 * only the character model whose id matches the Controller's active id, and colors the name by
 * whether the player is AI. ResetPlayer hides every model and blanks the name.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace GameUI
{
    public class SearchingPlayer : MonoBehaviour
    {
        public List<CharacterBase> characters = new List<CharacterBase>();
        public TextMeshPro playerName;
        public Controller playerMotor;
        public Color playerNameColor;
        public Color opponentNameColor;

        public void SetPlayer(string pName)
        {
            playerName.text = pName;
            playerMotor.SetPlayer(pName);
            SetActiveCharacter(playerMotor.GetActiveCharacterId());
            playerName.color = playerMotor.isAIPlayer ? opponentNameColor : playerNameColor;
        }

        public void ResetPlayer()
        {
            foreach (var character in characters)
            {
                character.gameObject.SetActive(false);
            }
            playerName.text = "";
        }

        void SetActiveCharacter(int charId)
        {
            foreach (var character in characters)
            {
                // If no id matches, every model is hidden; if several share the id, all of them
                // show.
                var active = character.id == charId;
                character.gameObject.SetActive(active);
            }
        }
    }
}
