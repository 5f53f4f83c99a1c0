namespace kshellLib.Helpers
{
    public class PasswordHelper
    {
        #region Methoden
        /// <summary>
        /// Prüft, ob das eingebene Passwort korrekt ist.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static UnlockState UnlockAttempt(string input)
        {
            //Sperrschutz bleibt weiterhin
            UnlockState newUnlockState = UnlockState.LOCKED;
            switch(input)
            {
                case "99901":
                    //Nutzerrechte werden erteilt
                    newUnlockState = UnlockState.UNLOCKED_USER;
                    break;
                case"01337":
                    //Administratoren-Rechte werden erteilt
                    newUnlockState = UnlockState.UNLOCKED_ADMIN;
                    break;
            }
            return newUnlockState;
        }
        #endregion
    }
}
