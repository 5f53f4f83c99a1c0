/*
 * Maps usage code 1 to "DigitalHD" and 2 to "LTE", and any other code to an empty string, which
 * Rename reads as "leave this adapter alone".
 */
namespace NetworkSettings.Functions
{
    public class GetInternNetworkName
    {
        public string GetName(int internUsage)
        {
            string name = string.Empty;
            if (internUsage == 1)
            {
                name = "DigitalHD";
            }
            else if(internUsage == 2)
            {
                name = "LTE";
            }
            return name;
        }
    }
}
