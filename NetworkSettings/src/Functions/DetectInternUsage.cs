/*
 * Sorts an adapter into a usage code by reading its description text, compared in upper case. The
 * result is 1 or 2 for known adapters and 0 for anything unrecognised.
 */
namespace NetworkSettings.Functions
{
    public class DetectInternUsage
    {
        public int GetInternUsage(string description)
        {
            int result = 0;

            // The first group is tested first, so a description that matches it and also contains
            // "REMOTE NDIS" still yields 1. An empty description yields 0, and a null one throws
            // on ToUpper.
            if (
                description.ToUpper().Contains("ASIX AX88179") || //digital HD
                description.ToUpper().StartsWith("REALTEK USB") ||
                description.ToUpper().StartsWith("INTEL(R) 82579LM GIGABIT NETWORK CONNECTION") ||
                description.ToUpper().StartsWith("INTEL(R)I210 GIGABIT NETWORK CONNECTION") ||
                description.ToUpper().StartsWith("LAN9500A") || 
                description.ToUpper().StartsWith("INTEL(R) I210 GIGABIT NETWORK CONNECTION"))
            {
                result = 1;
            }
            else if (description.ToUpper().Contains("REMOTE NDIS"))
            {
                result = 2;
            }

            return result;
        }
    }
}
