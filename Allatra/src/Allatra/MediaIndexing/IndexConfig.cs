namespace Allatra.MediaIndexing
{
	/// <summary>
	/// Konfiguration der Medienindizierung (Basis von InternalIndexConfig).
	/// Die Methoden entsprechen der Schnittstelle IIndexConfig der nativen Bibliothek; kein Aufrufer nutzt sie.
	/// </summary>
	public abstract class IndexConfig
	{
	}
}
