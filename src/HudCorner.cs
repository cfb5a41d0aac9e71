namespace WheelOfJalnovia
{
    /// <summary>
    /// the corner of the screen the run panel sits in
    /// </summary>
    public enum HudCorner
    {
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight
    }
}
