namespace MainUI
{
    /// <summary>
    /// Markers picked on a waveform (NoSelection ... RampSelection), and where RemoveData and RemoveOffset work from them (Before, After, Between).
    /// </summary>
    public enum SelectionMode { NoSelection, SinglePoint, DualPoint, RampSelection, Before, After, Between }
}
