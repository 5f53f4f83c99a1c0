/*
 * Holds one detected network adapter: its name, its description and the usage code that
 * DetectInternUsage derives from the description. The settings view model later filters adapters
 * on that code and maps it to a new adapter name.
 */
namespace NetworkSettings.Classes
{
    public class FoundNetworkInterface
    {
        private string _name;
        private string _description;
        private int _internUsage;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public int InternUsage
        {
            get { return _internUsage; }
            private set { _internUsage = value; }
        }
        public FoundNetworkInterface(string name, string description, int internUsage)
        {
            Name = name;
            Description = description;
            InternUsage = internUsage;
        }
    }
}
