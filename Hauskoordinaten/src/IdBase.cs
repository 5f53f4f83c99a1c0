/*
 * Supplies the IsInUmkreis flag inherited by Plz and Gemeinde; radius updates set it, and filtered
 * searches read it.
 */
namespace Hauskoordinaten
{
    public class IdBase
    {
        #region private
        private bool _isInUmkreis;
        #endregion

        #region Public
        public bool IsInUmkreis
        {
            get { return _isInUmkreis; }
            set { _isInUmkreis = value; }
        }
        #endregion
    }
}
