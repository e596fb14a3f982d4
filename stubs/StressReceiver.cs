// Stand-in for the third-party camera-shake asset (not its code): Options only turns it on and off.
using UnityEngine;

public class StressReceiver : MonoBehaviour { }
