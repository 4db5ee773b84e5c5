namespace BriveRa
{
    /// <summary>
    /// The possible auto tracking status
    /// </summary>
    public enum AutoTrackingStatus
    {
        /// <summary>
        ///     NO face tracked
        /// </summary>
        Lost,

        /// <summary>
        ///     ONE face tracked
        /// </summary>
        Tracking,

        /// <summary>
        ///     Multiple faces tracked
        /// </summary>
        Multiple
    }

    /// <summary>
    /// The Auto tracking zoom states
    /// </summary>
    public enum AutoTrackingAngleState
    {
        /// <summary>
        /// The wide angle is Off
        /// </summary>
        Off,

        /// <summary>
        /// The wide angle is on to Full Body
        /// </summary>
        FullBody,

        /// <summary>
        /// The wide angle is on to Upper Body
        /// </summary>
        UpperBody
    }
}
