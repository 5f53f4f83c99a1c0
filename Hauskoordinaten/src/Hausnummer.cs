/*
 * Holds a house number's id and its text, which serves both as the display text and as the
 * ToString result.
 */
namespace Hauskoordinaten
{
    public class Hausnummer
    {
        private int _id;
        private string _hausnr;       

        public string AnzeigeText => Hausnr;

        public int Id { get => _id; private set => _id = value; }

        public string Hausnr { get => _hausnr; private set => _hausnr = value; }

        public Hausnummer(int id, string hausnr)
        {
            Id = id;
            Hausnr = hausnr;
        }

        public override string ToString()
        {
            return Hausnr;
        }
    }
}
