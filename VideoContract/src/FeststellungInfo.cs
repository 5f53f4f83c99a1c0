/*
 * Holds a finding's text together with a special-property number. Both values come from the
 * constructor and can be replaced later through the read-write properties, which store them as
 * given without checks.
 */
namespace VideoContract
{
    public class FeststellungInfo
    {
        private string _text;
        private int _sonderEigenschaftNr;
        private string _sonderEigenschaftText;

        public int SonderEigenschaftNr
        {
            get
            {
                return _sonderEigenschaftNr;
            }
            set
            {
                _sonderEigenschaftNr = value;
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                _text = value;
            }
        }

        public FeststellungInfo(string text, int sonderEigenschaftNr)
        {
            _text = text;
            _sonderEigenschaftNr = sonderEigenschaftNr;
        }
    }
}
