public enum FWUpdateResult
{
    Success,
    UnsupportedTerminal,
    HwMismatch,
    FormatError,
    UnknownError
}
