/*
 * Steps through ten tutorial pictures on one UI image, then starts the enemy waves. Start shows
 * the first picture only when the saved "Tutorial" preference is "true"; each later SetImage call
 * shows the next, positions it from imagesPos and switches the parent's anchors by range.
 */
using UnityEngine;
using UnityEngine.UI;
public class TutorialManager : MonoBehaviour
{
    public Sprite[] tutorialImages;

    /// <summary>
    /// imagesPos[n] is the anchored position for tutorialImages[n]; both need at least ten entries.
    /// </summary>
    public Vector3[] imagesPos;

    public Canvas tutorialCanvas;

    public Image mainImage;

    private int nextImage;

    private WaveSpawner spawner;
    // Start is called before the first frame update
    void Start()
    {
        spawner = GameObject.FindGameObjectWithTag("WaveSpawner").GetComponent<WaveSpawner>();

        nextImage = 0;
        // With any other saved value, Start shows no picture and does not start the spawner.
        if (PlayerPrefs.GetString("Tutorial") == "true")
        {
            SetImage();
        }
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Advances one tutorial picture per call; after ten pictures it hides the image and the
    /// tutorial's canvas, with its Next button, and starts the waves.
    /// </summary>
    public void SetImage()
    {
        Debug.Log(nextImage);
        var mainChild = transform.GetChild(0).gameObject.GetComponent<RectTransform>();
        if (nextImage >= 10)
        {
            mainImage.enabled = false;
            tutorialCanvas.enabled = false;
            spawner.BeginSpawning();
            return;
        }

        mainImage.sprite = tutorialImages[nextImage];
        mainImage.SetNativeSize();
        // Pictures 0 to 3 keep the current anchors, 4 to 6 are anchored bottom-centre and 7 to 9
        // bottom-right; e.g. nextImage 5 uses the bottom-centre setup with imagesPos[5].
        if (nextImage < 4)
            mainImage.rectTransform.anchoredPosition = imagesPos[nextImage];

        else if (nextImage < 7)
        {
            mainChild.anchorMax = new Vector2(0.5f, 0);
            mainChild.anchorMin = new Vector2(0.5f, 0);
            mainChild.pivot = new Vector2(0.5f, 0);
            mainImage.rectTransform.anchoredPosition = imagesPos[nextImage];
        }
        else
        {
            mainChild.anchorMax = new Vector2(1, 0);
            mainChild.anchorMin = new Vector2(1, 0);
            mainChild.pivot = new Vector2(1, 0);
            mainImage.rectTransform.anchoredPosition = imagesPos[nextImage];
        }
        nextImage++;
        // Once the tenth picture is shown, the anchors go back to centre and the first grandchild
        // moves to a fixed spot before the next call hides everything.
        if (nextImage >= 10)
        {
            Debug.Log(transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().localPosition);
            mainChild.anchorMax = new Vector2(0.5f, 0.5f);
            mainChild.anchorMin = new Vector2(0.5f, 0.5f);
            mainChild.pivot = new Vector2(0.5f, 0.5f);
            transform.GetChild(0).GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(-20f, 85, 0);
        }
    }
}
