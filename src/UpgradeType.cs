/// <summary>
/// Lists the two upgrade kinds, Passive and Avtivable.
/// </summary>
public enum UpgradeType {Passive, Avtivable}
