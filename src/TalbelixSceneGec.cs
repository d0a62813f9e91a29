/*
 * Loads the scene at build index 0, either right away on Start when loadOnStart is set, or
 * whenever the L key is pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TalbelixSceneGec : MonoBehaviour
{
    public bool loadOnStart = true;

	void Start ()
    {
        if (loadOnStart)
        {
            SceneManager.LoadScene(0);
        }
	}
	
	void Update ()
    {
        if(Input.GetKeyDown(KeyCode.L)){
            SceneManager.LoadScene(0);
        }
    }

}
