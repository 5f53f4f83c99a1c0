namespace Allatra.MediaIndexing
{
	/// <summary>
	/// Используется для доступа из рамок библиотеки.
	/// Методы соответствуют описанию интерфейса библиотеки.
	/// </summary>
	internal class InternalIndexEntry : IndexEntry
	{
		private unsafe IIndexEntry* m_pIndexEntry;
	}
}
