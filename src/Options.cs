/*
 * Loads saved graphics, audio and resolution settings from PlayerPrefs at Start, pushes them into
 * the settings dropdowns and sliders, and applies them to QualitySettings, the audio mixers and
 * post-processing. When a key has never been saved, the default written depends on processor
 * count: under four cores it saves shadows off, texture limit 2, post-processing off and no
 * anti-aliasing; four or more cores save shadows on, full textures, post-processing on and 4x
 * anti-aliasing. The public Change and Set methods apply one setting and write it back, so their
 * key names and encodings must match what Start reads. It also handles quitting, reloading, and
 * camera speed and focal length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;

public class Options : MonoBehaviour
{
    private int processorFrequency;
    private int processorcount;
    private int graphicsMemorySize;
    private int systemMemorySize;

    private Resolution[] resolutions;
    public Dropdown resolutionDropdwon;
    public Dropdown TextureDropdown;
    public Dropdown ppDropdown;
    public Dropdown cameraShakeDropdown;
    public Dropdown shadowsDropdown;
    public Dropdown antiAliasingDropdown;
    public Slider audioSlider;
    public Slider musicSlider;
    public AudioMixer masterMixer;
    public AudioMixer musicMixer;
    /// <summary>
    /// Holds the W x H labels in dropdown order; SetResolution parses the chosen label back into
    /// numbers, so it must run after GetResolutions has filled this list.
    /// </summary>
    private List<string> options;
    private float deltaTime;
    public StressReceiver cloudsProjector;
    public PostProcessLayer postProccessing;
    private CanvasManager canvasManager;
    private float uiScaleFactor;
    public CameraManager cameraManager;
    /// <summary>
    /// Captured once at Start; SetCameraFOV scales from this base, so repeated calls do not
    /// compound.
    /// </summary>
    private float mainCameraFocalLenth;
    public Text cameraSpeedText;
    public Text cameraFocalLengthext;
    void Start()
    {
        canvasManager = GameObject.FindGameObjectWithTag("CanvasManager").GetComponent<CanvasManager>();
        mainCameraFocalLenth = Camera.main.focalLength;
        processorFrequency = SystemInfo.processorFrequency;
        processorcount = SystemInfo.processorCount;
        graphicsMemorySize = SystemInfo.graphicsMemorySize;
        systemMemorySize = SystemInfo.systemMemorySize;


        GetResolutions();


        // GetInt returns 0 for a missing key, so a first run takes the 0 branch; the last branch
        // only catches other stored numbers and rewrites them to 0. Only the dropdown is set here;
        // ChangeClouds is not called.
        if (PlayerPrefs.GetInt("clouds") == 1)
        {
            cameraShakeDropdown.value = 1;
            cameraShakeDropdown.RefreshShownValue();
        }
        else if (PlayerPrefs.GetInt("clouds") == 0)
        {
            cameraShakeDropdown.value = 0;
            cameraShakeDropdown.RefreshShownValue();
        }
        else
        {
            cameraShakeDropdown.value = 0;
            cameraShakeDropdown.RefreshShownValue();
            PlayerPrefs.SetInt("clouds", 0);
        }

        // The remaining settings are stored as strings, and GetString returns an empty string for
        // a missing key, so each empty-string branch is the first run and saves the default.
        if (processorcount < 4)
        {
            // Shadows are stored as 0 for all shadows and 1 for none, matching ChangeShadows;
            // machines with fewer than four cores default to none.
            if (PlayerPrefs.GetString("shadows") == "")
            {
                shadowsDropdown.value = 1;
                shadowsDropdown.RefreshShownValue();
                PlayerPrefs.SetString("shadows", "" + 1);
            }
            else if (PlayerPrefs.GetString("shadows") == "0")
            {
                shadowsDropdown.value = 0;
                ChangeShadows(0);
                PlayerPrefs.SetString("shadows", "0");
            }
            else if (PlayerPrefs.GetString("shadows") == "1")
            {
                shadowsDropdown.value = 1;
                ChangeShadows(1);
                PlayerPrefs.SetString("shadows", "" + 1);
            }

            // The texture key holds the masterTextureLimit itself; 2 draws each texture at a
            // quarter of its width and height.
            if (PlayerPrefs.GetString("texture") == "")
            {
                TextureDropdown.value = 2;
                TextureDropdown.RefreshShownValue();
                PlayerPrefs.SetString("texture", "2");
            }
            else
            {
                // int.Parse throws on a stored value that is not a whole number.
                TextureDropdown.value = int.Parse(PlayerPrefs.GetString("texture"));
                TextureDropdown.RefreshShownValue();
                ChangeTexture(TextureDropdown.value);
            }

            // pp is stored as 1 for on and 2 for off, while the dropdown uses 0 for on and 1 for
            // off; these branches also switch the layer directly.
            if (PlayerPrefs.GetString("pp") == "")
            {
                postProccessing.enabled = false;
                ppDropdown.value = 1;
                ppDropdown.RefreshShownValue();
                PlayerPrefs.SetString("pp", "2");
            }
            else if (PlayerPrefs.GetString("pp") == "1")
            {
                postProccessing.enabled = true;
                ppDropdown.value = 0;
                ppDropdown.RefreshShownValue();
            }
            else if (PlayerPrefs.GetString("pp") == "2")
            {
                postProccessing.enabled = false;
                ppDropdown.value = 1;
                ppDropdown.RefreshShownValue();
                PlayerPrefs.SetString("pp", "2");
            }

            // Anti-aliasing is stored as the dropdown index; ChangeAntiAliasing maps 0, 1, 2 and 3
            // to 8, 4, 2 and 0 samples.
            if (PlayerPrefs.GetString("antiAlaising") == "")
            {
                antiAliasingDropdown.value = 3;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "3");
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "0")
            {
                antiAliasingDropdown.value = 0;
                antiAliasingDropdown.RefreshShownValue();
                ChangeAntiAliasing(0);
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "1")
            {
                antiAliasingDropdown.value = 1;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "1");
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "2")
            {
                antiAliasingDropdown.value = 2;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "2");
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "3")
            {
                antiAliasingDropdown.value = 3;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "3");
            }

        }
        else if (processorcount >= 4)
        {

            // With four or more cores the first-run defaults are higher: shadows 0, texture 0,
            // post-processing 1 and anti-aliasing 1.
            if (PlayerPrefs.GetString("shadows") == "")
            {
                shadowsDropdown.value = 0;
                shadowsDropdown.RefreshShownValue();
                PlayerPrefs.SetString("shadows", "0");
            }
            else if (PlayerPrefs.GetString("shadows") == "0")
            {
                shadowsDropdown.value = 0;
                ChangeShadows(0);
                PlayerPrefs.SetString("shadows", "0");
            }
            else if (PlayerPrefs.GetString("shadows") == "1")
            {
                shadowsDropdown.value = 1;
                ChangeShadows(1);
                PlayerPrefs.SetString("shadows", "" + 1);
            }

            if (PlayerPrefs.GetString("texture") == "")
            {
                Debug.Log("SET TUXTURE");
                TextureDropdown.value = 0;
                TextureDropdown.RefreshShownValue();
                PlayerPrefs.SetString("texture", "0");
            }
            else
            {
                TextureDropdown.value = int.Parse(PlayerPrefs.GetString("texture"));
                TextureDropdown.RefreshShownValue();
                ChangeTexture(TextureDropdown.value);
            }

            if (PlayerPrefs.GetString("pp") == "")
            {
                postProccessing.enabled = true;
                ppDropdown.value = 0;
                ppDropdown.RefreshShownValue();
                PlayerPrefs.SetString("pp", "" + 1);
            }
            else if (PlayerPrefs.GetString("pp") == "1")
            {
                postProccessing.enabled = true;
                ppDropdown.value = 0;
                ppDropdown.RefreshShownValue();
            }
            else if (PlayerPrefs.GetString("pp") == "2")
            {
                postProccessing.enabled = false;
                ppDropdown.value = 1;
                ppDropdown.RefreshShownValue();
                PlayerPrefs.SetString("pp", "2");
            }

            if (PlayerPrefs.GetString("antiAlaising") == "")
            {
                antiAliasingDropdown.value = 1;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "1");
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "0")
            {
                antiAliasingDropdown.value = 0;
                antiAliasingDropdown.RefreshShownValue();
                ChangeAntiAliasing(0);
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "1")
            {
                antiAliasingDropdown.value = 1;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "1");
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "2")
            {
                antiAliasingDropdown.value = 2;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "2");
            }
            else if (PlayerPrefs.GetString("antiAlaising") == "3")
            {
                antiAliasingDropdown.value = 3;
                antiAliasingDropdown.RefreshShownValue();
                PlayerPrefs.SetString("antiAlaising", "3");
            }
        }

        // Sliders hold linear volume while the mixer takes decibels, 20 times log10 of the value,
        // so 0.8 gives about -1.9 dB and 0.15 about -16.5 dB. GetFloat returns 0 for a missing
        // key, and anything under 0.001 (-60 dB) falls back to the default, which also keeps Log10
        // away from 0.
        if (PlayerPrefs.GetFloat("Audio") >= 0.001f)
        {
            masterMixer.SetFloat("AudioVol", Mathf.Log10((PlayerPrefs.GetFloat("Audio"))) * 20);
            audioSlider.value = PlayerPrefs.GetFloat("Audio");
        }
        else
        {
            masterMixer.SetFloat("AudioVol", Mathf.Log10(0.8f) * 20);
            audioSlider.value = 0.8f;
        }

        if (PlayerPrefs.GetFloat("music") >= 0.001f)
        {
            musicMixer.SetFloat("MusicVol", Mathf.Log10((PlayerPrefs.GetFloat("music"))) * 20);
            musicSlider.value = PlayerPrefs.GetFloat("music");
        }
        else
        {
            musicMixer.SetFloat("MusicVol", Mathf.Log10(0.15f) * 20);
            musicSlider.value = 0.15f;
        }
    }

    private void Update()
    {

        // Exponential moving average of the unscaled frame time: each frame closes 10% of the gap,
        // so an average of 0.020 followed by a 0.030 s frame becomes 0.021.
        deltaTime += (Time.unscaledDeltaTime - deltaTime) * 0.1f;
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            canvasManager.CloseCanvas();
        }
        if (Input.GetKeyDown(KeyCode.K)) // Test delete All
        {
            // Wipes every saved key, so the next Start writes this machine's first-run defaults
            // again.
            PlayerPrefs.DeleteAll();
        }

    }

    /// <summary>
    /// Index 0 turns all shadows on and any other index disables them; the stored text mirrors the
    /// index.
    /// </summary>
    public void ChangeShadows(int shadowsIndex)
    {
        if (shadowsIndex == 0)
        {
            QualitySettings.shadows = UnityEngine.ShadowQuality.All;
            PlayerPrefs.SetString("shadows", "0");
        }
        else
        {
            QualitySettings.shadows = UnityEngine.ShadowQuality.Disable;
            PlayerPrefs.SetString("shadows", "1");
        }
    }

    /// <summary>
    /// Index 1 disables the cloudsProjector component and any other index enables it; the stored
    /// int mirrors the index.
    /// </summary>
    public void ChangeClouds(int cloudsIndex)
    {
        if (cloudsIndex == 1)
        {
            cloudsProjector.enabled = false;
            PlayerPrefs.SetInt("clouds", 1);
        }
        else
        {
            cloudsProjector.enabled = true;
            PlayerPrefs.SetInt("clouds", 0);
        }
    }


    /// <summary>
    /// Dropdown index 1 turns post-processing off and is stored as 2; any other index turns it on
    /// and is stored as 1, the encoding Start reads back.
    /// </summary>
    public void ChangePP(int ppIndex)
    {
        if (ppIndex == 1)
        {
            postProccessing.enabled = false;
            PlayerPrefs.SetString("pp", "2");
        }
        else
        {
            postProccessing.enabled = true;
            PlayerPrefs.SetString("pp", "1");
        }
    }

    /// <summary>
    /// Indexes 0 to 3 give 8, 4, 2 and 0 MSAA samples; any other index changes nothing.
    /// </summary>
    public void ChangeAntiAliasing(int aaIndex)
    {
        if (aaIndex == 0)
        {
            PlayerPrefs.SetString("antiAlaising", "0");
            QualitySettings.antiAliasing = 8;
        }
        else if (aaIndex == 1)
        {
            PlayerPrefs.SetString("antiAlaising", "1");
            QualitySettings.antiAliasing = 4;
        }
        else if (aaIndex == 2)
        {
            PlayerPrefs.SetString("antiAlaising", "2");
            QualitySettings.antiAliasing = 2;
        }
        else if (aaIndex == 3)
        {
            PlayerPrefs.SetString("antiAlaising", "3");
            QualitySettings.antiAliasing = 0;
        }

    }

    /// <summary>
    /// Each branch stores the index as text and parses it straight back, so masterTextureLimit ends
    /// up equal to the index: 0 full size, 1 half, 2 a quarter, 3 an eighth of each dimension. Any
    /// other index changes nothing.
    /// </summary>
    public void ChangeTexture(int TextureIndex)
    {
        if (TextureIndex == 0)
        {
            PlayerPrefs.SetString("texture", "0");
            QualitySettings.masterTextureLimit = int.Parse(PlayerPrefs.GetString("texture"));
        }
        else if (TextureIndex == 1)
        {
            PlayerPrefs.SetString("texture", "1");
            QualitySettings.masterTextureLimit = int.Parse(PlayerPrefs.GetString("texture"));
        }
        else if (TextureIndex == 2)
        {
            PlayerPrefs.SetString("texture", "2");
            QualitySettings.masterTextureLimit = int.Parse(PlayerPrefs.GetString("texture"));
        }
        else if (TextureIndex == 3)
        {
            PlayerPrefs.SetString("texture", "3");
            QualitySettings.masterTextureLimit = int.Parse(PlayerPrefs.GetString("texture"));
        }

    }

    public void GetResolutions()
    {
        resolutions = Screen.resolutions;
        resolutionDropdwon.ClearOptions();

        options = new List<string>();
        int currentResIndex = 0;
        // Keeps modes at least 800 wide whose refresh rate is no more than 4 Hz below the current
        // one; refresh rates of one size share a label, so 1920 x 1080 at 60 Hz and at 144 Hz
        // become one entry.
        for (int i = 0; i < resolutions.Length; i++)
        {
            if (resolutions[i].width >= 800)
            {
                if ((resolutions[i].refreshRate) >= (Screen.currentResolution.refreshRate - 4))
                {
                    string option = resolutions[i].width + " x " + resolutions[i].height;
                    if (!options.Contains(option))
                    {
                        options.Add(option);
                    }

                    // The index is looked up in the deduplicated list; when no kept mode matches
                    // the current size it stays 0, the first entry.
                    if (resolutions[i].width == Screen.currentResolution.width
                        && resolutions[i].height == Screen.currentResolution.height)
                    {
                        currentResIndex = options.IndexOf(option);
                    }
                }
            }
        }

        resolutionDropdwon.AddOptions(options);
        // resSet stays empty until the player has picked a resolution once, so until then the
        // dropdown only shows the current size and nothing is applied.
        if (PlayerPrefs.GetString("resSet") == "")
        {
            resolutionDropdwon.value = currentResIndex;
            resolutionDropdwon.RefreshShownValue();
        }
        else
        {
            // The saved index refers to the list built this session. If the display's mode list
            // differs, it may point at another entry; the dropdown keeps it inside the list.
            resolutionDropdwon.value = PlayerPrefs.GetInt("Res");
            SetResolution(resolutionDropdwon.value);
        }
    }

    /// <summary>
    /// Both branches apply the chosen size with a 60 Hz request, rescale the UI and save the index;
    /// the first also sets resSet so later sessions restore the choice.
    /// </summary>
    public void SetResolution(int resolutionIndex)
    {
        if (PlayerPrefs.GetString("resSet") == "")
        {
            // Splitting "1920 x 1080" on spaces gives ["1920","x","1080"]. Element 0 is the width
            // and element 2 is the height.
            string[] dimensions = options[resolutionIndex].Split(' ');
            int width = int.Parse(dimensions[0]);
            int height = int.Parse(dimensions[2]);
            Screen.SetResolution(width, height, Screen.fullScreen, 60);
            // Passes the width, so the UI scale follows horizontal resolution.
            RescalUI(width);
            PlayerPrefs.SetInt("Res", resolutionIndex);
            PlayerPrefs.SetString("resSet", "Yes");
        }
        else
        {
            string[] dimensions = options[resolutionIndex].Split(' ');
            int width = int.Parse(dimensions[0]);
            int height = int.Parse(dimensions[2]);
            Screen.SetResolution(width, height, Screen.fullScreen, 60);
            RescalUI(width);
            PlayerPrefs.SetInt("Res", resolutionIndex);
        }

    }

    /// <summary>
    /// The first three bounds are inclusive and the last two exclusive: 1366 gives 0.65, 1400 gives
    /// 0.65, 1600 gives 0.9 and 1920 gives 1.
    /// </summary>
    private void RescalUI(float width)
    {
        if (width <= 800)
        {
            uiScaleFactor = 0.45f;
        }
        else if (width <= 1100)
        {
            uiScaleFactor = 0.58f;
        }
        else if (width <= 1400)
        {
            uiScaleFactor = 0.65f;
        }
        else if (width < 1600)
        {
            uiScaleFactor = 0.8f;
        }
        else if (width < 1700)
        {
            uiScaleFactor = 0.9f;
                
        }
        else
        {
            uiScaleFactor = 1f;
        }

            // FindObjectsOfType returns only active objects, so a canvas that is inactive now
            // keeps its old scale factor.
            CanvasScaler[] canvass = FindObjectsOfType<CanvasScaler>();
        foreach (var item in canvass)
        {
            item.scaleFactor = uiScaleFactor;
        }


    }

    public void ApplicationQuit()
    {
        Application.Quit();
    }

    public void ApplicationReload()
    {
        // The Tutorial flag is written before the reload, so it is already stored when the
        // reloaded scene starts.
        PlayerPrefs.SetString("Tutorial", "false");
        Scene currentScene = SceneManager.GetActiveScene();
        // Time.timeScale is global and survives scene loads, so it is reset to 1 before loading.
        Time.timeScale = 1;
        SceneManager.LoadScene(currentScene.name);
    }

    public void ApplicationMainMenu()
    {
        Time.timeScale = 1;
        SceneManager.LoadScene(0);
    }

    /// <summary>
    /// Converts the slider's linear value to decibels as in Start and saves the linear value, the
    /// form Start reads back.
    /// </summary>
    public void SetVolume(float value)
    {
        masterMixer.SetFloat("AudioVol", Mathf.Log10(value) * 20);
        PlayerPrefs.SetFloat("Audio", value);
    }

    public void SetMusicVolume(float value)
    {
        musicMixer.SetFloat("MusicVol", Mathf.Log10(value) * 20);
        PlayerPrefs.SetFloat("music", value);
    }

    /// <summary>
    /// Scales the base speeds kept on the CameraManager, so 1 restores them and 2 doubles both; the
    /// label shows inOustSpeed.
    /// </summary>
    public void SetCameraSpeed(float value)
    {
        cameraManager.inOustSpeed = cameraManager.mainInQustSpeed * value;
        cameraManager.lateralSpeed = cameraManager.mainLateralSpeed * value;
        cameraSpeedText.text = cameraManager.inOustSpeed.ToString();
    }

    /// <summary>
    /// Adding 0.5 makes 0.5 the neutral value: 0.5 keeps the focal length from Start, 1 gives 1.5
    /// times it and 0 halves it.
    /// </summary>
    public void SetCameraFOV(float value)
    {
        Camera.main.focalLength = mainCameraFocalLenth * (value + 0.5f);
        cameraFocalLengthext.text = Camera.main.focalLength.ToString();
    }

}
