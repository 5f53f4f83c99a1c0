/*
 * Pairs a button number, fixed at construction, with separate commands for press and release.
 */
namespace Joystick.Contract
{
    public class Button : IButton
    {
        private readonly int _id;
        private IInputCommand _down;
        private IInputCommand _up;

        public int Id
        {
            get { return _id; }
        }

        public Button(int id)
        {
            _id = id;
        }

        public IInputCommand Down
        {
            get { return _down; }
            set { _down = value; }
        }

        /// <summary>
        /// Stays null unless set, the same as Down.
        /// </summary>
        public IInputCommand Up
        {
            get { return _up; }
            set { _up = value; }
        }

    }
}
