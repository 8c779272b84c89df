/// <summary>
/// Update outcome codes; the last four members alias the first four, so Ok equals Success.
/// </summary>
public enum FWUpdateResult
{
    Success,
    UnsupportedTerminal,
    HwMismatch,
    FormatError,
    UnknownError,
    Ok = Success,
    Unsupported = UnsupportedTerminal,
    HWMissmatch = HwMismatch,
    Format = FormatError
}
