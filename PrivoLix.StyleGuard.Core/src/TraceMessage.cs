/*
 * Callback signature that receives a trace event's type, title and details.
 */
namespace PrivoLix.StyleGuard.Core {
    public delegate void TraceMessage(StyleGuardTraceType type, string title, string details);
}
