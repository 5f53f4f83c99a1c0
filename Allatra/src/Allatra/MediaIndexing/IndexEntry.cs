namespace Allatra.MediaIndexing
{
	/// <summary>
	/// Eintrag eines Medienindex (Basis von InternalIndexEntry).
	/// Die Methoden entsprechen der Schnittstelle IIndexEntry der nativen Bibliothek; kein Aufrufer nutzt sie.
	/// </summary>
	public abstract class IndexEntry
	{
	}
}
