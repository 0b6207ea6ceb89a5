namespace GartatiaElectricEffect
{
    /// <summary>
    /// How an ElectricEffect lays its textures along a bolt.
    /// </summary>
    public enum ElectricEffectType
    {
        /// <summary>
        /// Each straight piece of the jagged bolt, from one corner to the next, is one texture
        /// stretched along it: the texture's left edge at the first corner, its right edge at the
        /// next, its height as the bolt's thickness.
        /// </summary>
        CornerToCorner
    }
}
