/*
 * Holds a float Stärke and an int Spalte; the constructor takes Stärke as a byte, so it starts
 * between 0 and 255.
 */
namespace DSFilter
{
    public class PeakValue
    {
        private float _stärke;
        private int _spalte;

        public float Stärke
        {
            get { return _stärke; }
            set { _stärke = value; }
        }

        public int Spalte
        {
            get { return _spalte; }
            set { _spalte = value; }
        }

        public PeakValue(byte stärke, int spalte)
        {
            _stärke = stärke;
            _spalte = spalte;
        }
    }
}
