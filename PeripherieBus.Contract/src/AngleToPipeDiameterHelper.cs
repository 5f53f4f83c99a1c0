/*
 * Converts between a short diameter key and a double value using two fixed lookup tables, one for
 * each supported wheel diameter (125 and 200), with 90 handled as a constant zero. The constructor
 * fills both tables once, and the two public methods then only read them. GetWinkel goes from key
 * to value, and GetDurchmesser goes from value back to key.
 */
using System.Collections.Generic;
using System.Linq;

namespace PeripherieBus.Contract
{
    public class AngleToPipeDiameterHelper
    {
        /// <summary>
        /// Keys run from 250 to 1000 in ascending order; the table for 200 starts at 500.
        /// </summary>
        private Dictionary<short, double> _dictionary125;
        private Dictionary<short, double> _dictionary200;

        public AngleToPipeDiameterHelper()
        {
            InitLists();
        }

        /// <summary>
        /// GetWinkel treats the first enumerated entry as the smallest key, so entries are added in
        /// ascending key order.
        /// </summary>
        private void InitLists()
        {
            _dictionary125 = new Dictionary<short, double>();
            _dictionary125.Add(250, 3.6d);
            _dictionary125.Add(300, 5.6d);
            _dictionary125.Add(350, 9.3d);
            _dictionary125.Add(400, 12.7d);
            _dictionary125.Add(450, 15.9d);
            _dictionary125.Add(500, 19.1d);
            _dictionary125.Add(550, 22.5d);
            _dictionary125.Add(600, 25.9d);
            _dictionary125.Add(650, 29.6d);
            _dictionary125.Add(700, 33.3d);
            _dictionary125.Add(750, 37.2d);
            _dictionary125.Add(800, 41d);
            _dictionary125.Add(900, 44d);
            _dictionary125.Add(1000, 45d);

            _dictionary200 = new Dictionary<short, double>();
            _dictionary200.Add(500, 6.7d);
            _dictionary200.Add(550, 11d);
            _dictionary200.Add(600, 15.3d);
            _dictionary200.Add(650, 19.25d);
            _dictionary200.Add(700, 23.2d);
            _dictionary200.Add(750, 27d);
            _dictionary200.Add(800, 30.7d);
            _dictionary200.Add(900, 38.9d);
            _dictionary200.Add(1000, 45d);
        }

        /// <summary>
        /// Returns null for any other wheel diameter, and for keys that are not listed but not
        /// below the first key. For example, with wheel 125: key 300 gives 5.6, key 200 gives 0,
        /// and keys 275 and 1100 give null.
        /// </summary>
        public double? GetWinkel(short gerundeterDurchmesser, short raddurchmesserInMm)
        {
            double? result = null;
            if (raddurchmesserInMm == 90)
            {
                result = 0d;
            }
            else if (raddurchmesserInMm == 125)
            {
                if (_dictionary125.TryGetValue(gerundeterDurchmesser, out double value))
                {
                    result = value;
                }
                else if (gerundeterDurchmesser < _dictionary125.First().Key)
                {
                    result = 0d;
                }
            }
            else if (raddurchmesserInMm == 200)
            {
                if (_dictionary200.TryGetValue(gerundeterDurchmesser, out double value))
                {
                    result = value;
                }
                else if (gerundeterDurchmesser < _dictionary200.First().Key)
                {
                    result = 0d;
                }
            }

            return result;
        }

        /// <summary>
        /// Matches by exact double equality. On wheel 125, 5.6 returns 300, but 5.5 and 0 return
        /// null. Wheel 90 returns 0 whatever the value.
        /// </summary>
        public short? GetDurchmesser(double winkel, short raddurchmesserInMm)
        {
            short? result = null;
            if (raddurchmesserInMm == 90)
            {
                result = 0;
            }
            else if (raddurchmesserInMm == 125)
            {
                foreach (KeyValuePair<short, double> keyValuePair in _dictionary125)
                {
                    if (keyValuePair.Value == winkel)
                    {
                        result = keyValuePair.Key;
                        break;
                    }
                }
            }
            else if (raddurchmesserInMm == 200)
            {
                foreach (KeyValuePair<short, double> keyValuePair in _dictionary200)
                {
                    if (keyValuePair.Value == winkel)
                    {
                        result = keyValuePair.Key;
                        break;
                    }
                }
            }

            return result;
        }
    }
}
