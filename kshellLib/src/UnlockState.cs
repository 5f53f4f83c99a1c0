/*
 * Lists the lock states of the PC. The values are fixed and not consecutive: the admin state is
 * 256, not 2.
 */
namespace kshellLib
{
    public enum UnlockState
    {
        /// <summary>
        /// The PC is still locked
        /// </summary>
        LOCKED = 0,

        /// <summary>
        /// The PC is unlocked as a standard user
        /// </summary>
        UNLOCKED_USER = 1,

        /// <summary>
        /// The PC is unlocked with the admin password
        /// </summary>
        UNLOCKED_ADMIN = 256
    }
}
