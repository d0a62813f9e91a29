/*
 * Reads the t-shirt, character and animation indices from PlayerPrefs, each 0 when unset, and
 * InitializeStore applies all three to storeModel. TshirtInUse maps its index onto tshirts, so an
 * index outside that list throws.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameUI
{
    /// <summary>
    /// The items in use, kept in PlayerPrefs, and the store model that shows them.
    /// </summary>
    public class StoreManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake with no check, so a later instance replaces it.
        /// </summary>
        public static StoreManager Instance;

        public List<Texture> tshirts = new List<Texture>();
        public StoreModelScript storeModel;

        void Awake()
        {
            Instance = this;
        }

        public Texture TshirtInUse()
        {
            return tshirts[PlayerPrefs.GetInt("TshirtInUse", 0)];
        }

        public int CharacterInUse()
        {
            return PlayerPrefs.GetInt("CharacterInUse", 0);
        }

        public int AnimationInUse()
        {
            return PlayerPrefs.GetInt("AnimationInUse", 0);
        }

        public void InitializeStore()
        {
            storeModel.SetActiveCharacter(CharacterInUse());
            storeModel.SetCharacterTexture(TshirtInUse());
            storeModel.PlayAnimation(AnimationInUse());
        }
    }
}
