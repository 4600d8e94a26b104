namespace MainUI.Models.Utils
{
    /// <summary>
    /// Channel1 ... Channel16 first, in the order of FilesLib.Channel, so that the two cast into each other.
    /// </summary>
    public enum PlotTypes
    {
        Channel1,
        Channel2,
        Channel3,
        Channel4,
        Channel5,
        Channel6,
        Channel7,
        Channel8,
        Channel9,
        Channel10,
        Channel11,
        Channel12,
        Channel13,
        Channel14,
        Channel15,
        Channel16,
        /// <summary>
        /// Values from here on start at 16. Code treats (int)PlotType &lt; 16 as a channel.
        /// </summary>
        LmOnRampWaveForm,
        LmOffRampWaveForm,
        HmOnRampWaveForm,
        HmOffRampWaveForm,
        LmWaveFormModel,
        HmWaveFormModel
    }
}
