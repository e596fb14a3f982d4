/*
 * Drives the main menu: canvas toggles, opening links and quitting. To start a level, it stores
 * the tutorial choice, mutes the mixer, and loads the scene in the background behind a loading
 * screen that waits for a key press.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class MainMenuManager : MonoBehaviour
{
    public GameObject loadingScreen;
    public Slider slider;
    public Text progressText;

    public Sprite[] loadingImages;
    public Image loadingImage;
    public Sprite anyKeySprite;

    public Canvas MainMenu;
    public Canvas SelectMenu;
    public Canvas optionsMenu;

    public Toggle tutorialToggle;

    public AudioMixer mixer;

    private void Start()
    {
        // timeScale persists across scene loads, so a 0 left by an earlier scene would freeze
        // time-based updates here.
        if (Time.timeScale == 0)
        {
            Time.timeScale = 1f;
        }
    }

    public void OpenUrl(string url)
    {
        Application.OpenURL(url);
    }

    public void LoadLevel(int sceneIndex)
    {
        ChangeMenuCanvas();

        if (tutorialToggle.isOn == true)
        {
            PlayerPrefs.SetString("Tutorial", "true");
        }
        else
        {
            PlayerPrefs.SetString("Tutorial", "false");
        }

        // Sets the exposed mixer parameter to -80 dB, the mixer's lowest level, silencing audio
        // while loading.
        mixer.SetFloat("AudioVol", -80);

        StartCoroutine(LoadAsyncScene(sceneIndex));
    }

    IEnumerator LoadAsyncScene(int sceneIndex)
    {
        Debug.Log("ENABLE LOADING SCREEN");
        // Random.Range with ints excludes the upper bound, so it picks index 0 to 5, and
        // loadingImages needs at least six sprites.
        loadingScreen.GetComponent<Image>().sprite = loadingImages[Random.Range(0, 6)];
        loadingScreen.SetActive(true);
        AsyncOperation operation = SceneManager.LoadSceneAsync(sceneIndex);
        // With activation held back, Unity stops progress at 0.9 until allowSceneActivation is
        // set.
        operation.allowSceneActivation = false;

        while (!operation.isDone)
        {
            // Rescales 0 to 0.9 onto 0 to 1; for example, progress 0.45 shows 0.5 and "50%".
            float progress = Mathf.Clamp01(operation.progress / .9f);
            slider.value = progress;
            progressText.text = progress * 100f + "%";

            if (operation.progress >= .9f)
            {
                loadingImage.sprite = anyKeySprite;
                loadingImage.SetNativeSize();
                // The new scene activates only once a key is held after loading reaches 0.9.
                if (Input.anyKey)
                {
                    operation.allowSceneActivation = true;
                }
            }

            yield return null;
        }
    }

    public void ChangeMenuCanvas()
    {
        if (SelectMenu.enabled == true)
        {
            SelectMenu.enabled = false;
        }
        else
        {
            SelectMenu.enabled = true;
        }
    }

    public void OptionsMenu()
    {
        if (optionsMenu.enabled == true)
        {
            optionsMenu.enabled = false;
        }
        else
        {
            optionsMenu.enabled = true;
        }
    }

    public void ExitApplication()
    {
        Application.Quit();
    }
}
