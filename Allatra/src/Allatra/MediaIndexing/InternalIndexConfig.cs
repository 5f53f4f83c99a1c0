namespace Allatra.MediaIndexing
{
	/// <summary>
	/// Используется для доступа из рамок библиотеки.
	/// Методы соответствуют описанию интерфейса библиотеки.
	/// </summary>
	internal class InternalIndexConfig : IndexConfig
	{
		private unsafe IIndexConfig* m_pIndexConfig;
	}
}
