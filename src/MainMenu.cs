using UnityEngine;

/// <summary>
/// Holds no behaviour; the menu logic is in MainMenuManager.
/// </summary>
public class MainMenu : MonoBehaviour
{
    // Start is called before the first frame update
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }
}
