/*
 * Sets a fill image, the object's second child, to current health over maximum health, and resets
 * the object's rotation every frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class Healthbar : MonoBehaviour
{

    private Image healthbar;

    void Start()
    {
        healthbar = transform.GetChild(1).GetComponent<Image>();
    }

    private void Update()
    {
        transform.eulerAngles = new Vector3(0f, 0f, 0f);
    }

    public void UpdateHealthbar(float maxhealth, float currenthealth)
    {
        healthbar.fillAmount = currenthealth / maxhealth;
    }

}
