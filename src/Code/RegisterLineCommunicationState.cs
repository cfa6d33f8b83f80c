namespace WPF_fjernkontrol.Code
{
    /// <summary>
    /// Communication states of a register line; ToBrush gives each its background colour.
    /// </summary>
    public enum RegisterLineCommunicationState
    {
        None,
        Changed,
        Waiting,
        InProgress,
        Success,
        Error
    }
}
