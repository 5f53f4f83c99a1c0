/*
 * Pairs a joystick axis number, fixed at construction, with the command that axis triggers.
 */
namespace Joystick.Contract
{
    public class Axis : IAxis
    {
        private readonly int _id;
        private IInputCommand _command;

        public int Id
        {
            get { return _id; }
        }

        public Axis(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Null until assigned; the setter replaces it freely.
        /// </summary>
        public IInputCommand Command
        {
            get { return _command; }
            set { _command = value; }
        }

    }
}
