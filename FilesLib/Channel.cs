/*
 * Identifies a measurement channel; the USF parser maps channel numbers 1 to 16 to these values
 * and anything else to ChannelX.
 */
namespace FilesLib
{
    public enum Channel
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
        ChannelX
    }
}
