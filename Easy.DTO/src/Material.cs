/*
 * Pairs a short code with a label; the parameterless constructor leaves both null.
 */
namespace Easy.DTO
{
	public class Material
	{
		public Material(string kürzel, string bezeichnung)
		{
			this.Kürzel = kürzel;
			this.Bezeichnung = bezeichnung;
		}

		public Material() { }

		public string Kürzel { get; set; }
		public string Bezeichnung { get; set; }
	}
}
