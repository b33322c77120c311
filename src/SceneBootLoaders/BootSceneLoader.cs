using UnityEngine;
using UnityEngine.SceneManagement;

namespace SceneBootLoaders
{
    /// <summary>
    /// Entry point of the Boot scene: the spinner shows while the main menu loads.
    /// </summary>
    public class BootSceneLoader : MonoBehaviour
    {
        private void Start()
        {
            SceneManager.LoadScene("MainMenu");
        }
    }
}
