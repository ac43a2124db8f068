namespace Valvonix.WheelPickerCore
{
    /// <summary>Where a wheel's item text sits: any value but Left and Right centres it.</summary>
    public enum WheelItemAlign
    {
        /// <summary>
        /// Center is the default value, so an unset alignment centres.
        /// </summary>
        Center,
        Left,
        Right
    }
}
