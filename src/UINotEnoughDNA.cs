/// <summary>
/// The diamond-instead dialog shown when DNA is short; only its prefab differs from the base.
/// </summary>
public class UINotEnoughDNA : UIDiamondInstead
{
}
