/// <summary>
/// Three cache modes, Grow, Fixed and Reuse, valued zero to two.
/// </summary>
public enum CacheTypeEnum { Grow, Fixed, Reuse }
