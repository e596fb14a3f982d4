using UnityEngine;

public class Upgrade : MonoBehaviour {
    
    public UpgradeType upgradeType;
    public UpgradeTarget upgradeTarget;
    public new string name;
    public int price;
    // Start is called before the first frame update
    void Start() {
        
    }

    // Update is called once per frame
    void Update() {
        
    }

    /// <summary>
    /// This hides object.GetType. Calling it through an object or Component reference returns the
    /// runtime Type instead.
    /// </summary>
    public UpgradeType GetType(){
        return upgradeType;
    }
}
