namespace NetworkSettings.Functions
{
    public class DetectInternUsage
    {
        public int GetInternUsage(string descirption)
        {
            int result = 0;

            if (
                descirption.ToUpper().Contains("ASIX AX88179") || //digital HD
                descirption.ToUpper().StartsWith("REALTEK USB") ||
                descirption.ToUpper().StartsWith("INTEL(R) 82579LM GIGABIT NETWORK CONNECTION") ||
                descirption.ToUpper().StartsWith("INTEL(R)I210 GIGABIT NETWORK CONNECTION") ||
                descirption.ToUpper().StartsWith("LAN9500A") || 
                descirption.ToUpper().StartsWith("INTEL(R) I210 GIGABIT NETWORK CONNECTION"))
            {
                result = 1;
            }
            else if (descirption.ToUpper().Contains("REMOTE NDIS"))
            {
                result = 2;
            }

            return result;
        }
    }
}
