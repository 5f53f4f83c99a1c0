/*
 * Exposes a single WPF Point that implementers compute and callers only read.
 */
using System.Windows;

namespace VideoContract
{
    /// <summary>
    /// Schnittstelle für Point
    /// Wird für die Feststellungsanziege verwendet (Objekt auf der Peripherie)
    /// Auf dem Client ist das einfach der DynamicStreamProvider
    /// </summary>
    public interface IPointAufKreis
    {
        Point PointAufKreis { get; }
    }
}
