/*
 * Names the two processing kinds, RemovePoints and RemoveOffset, as an enum.
 */
namespace MainUI.Models.Utils
{
    public enum ProcessingType { RemovePoints, RemoveOffset }
}
