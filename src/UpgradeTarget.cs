/// <summary>
/// Lists the upgrade targets: each weapon kind, plus All and Begin.
/// </summary>
public enum UpgradeTarget {M1, Bazooka, Sniper, Mg, Bicycle, Medic, Armored, All, Begin}
