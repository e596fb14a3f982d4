/// <summary>
/// Lists the weapon kinds a unit can carry.
/// </summary>
public enum UnitWeapon {M1, Bazooka, Sniper, Mg, Bicycle, Medic, Armored}
