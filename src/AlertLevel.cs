// Severity of a GameLog message; ordered, so levels compare.
public enum AlertLevel
{
    Notify,
    Warning,
    Error,
    FatalError
}
