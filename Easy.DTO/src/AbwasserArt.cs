/*
 * Pairs a short code with a label; the parameterless constructor leaves both null.
 */
namespace Easy.DTO
{
	public class AbwasserArt
	{
		public AbwasserArt(string kürzel, string bezeichnung)
		{
			this.Kürzel = kürzel;
			this.Bezeichnung = bezeichnung;
		}

		public AbwasserArt() {}

		public string Kürzel { get; set; }
		public string Bezeichnung { get; set; }
	}
}
