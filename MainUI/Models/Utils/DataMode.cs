/*
 * Names the two data modes, Stacked and Raw, as an enum.
 */
namespace MainUI.Models.Utils
{
    public enum DataMode { Stacked, Raw }
}
