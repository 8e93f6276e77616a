/*
 * Escape toggles an additive "Map" scene over the current one while canEsc is set; public methods
 * switch scenes or quit.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Map : MonoBehaviour
{
    public bool canEsc;

    void Update()
    {
        if (!canEsc) return;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The scene's load state decides the toggle, so each press alternates loading and
            // unloading.
            if (!SceneManager.GetSceneByName("Map").isLoaded)
            {
                SceneManager.LoadSceneAsync("Map", LoadSceneMode.Additive);
            }
            else
            {
                SceneManager.UnloadSceneAsync("Map");
            }
        }
    }
    public void Transfer(string name)
    {
        SceneManager.LoadScene(name);
    }
    public void Exit()
    {
        Application.Quit();
    }
}
