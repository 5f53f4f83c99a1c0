/*
 * Eine Taste der Bildschirmtastatur (TastaturViewModel): das Zeichen mit Umschalt (groß), ohne
 * (klein) und mit AltGr, und ob die Taste in der Belegung klein bzw. groß sichtbar ist (Zeichen,
 * die in Datei- oder Pfadnamen nicht erlaubt sind, werden ausgeblendet).
 */
namespace CamEasy.TextBoxCustom
{
    public class LetterVM
    {
        public LetterVM(string buchstabeGroß, string buchstabeKlein, string buchstabeAltGr, bool isVisibleClein = true, bool isVisibleGross = true)
        {
            BuchstabeGroß = buchstabeGroß;
            BuchstabeKlein = buchstabeKlein;
            BuchstabeAltGr = buchstabeAltGr;
            IsVisibleClein = isVisibleClein;
            IsVisibleGross = isVisibleGross;
        }

        public string BuchstabeGroß { get; }

        public string BuchstabeKlein { get; }

        public string BuchstabeAltGr { get; }

        public bool IsVisibleClein { get; }

        public bool IsVisibleGross { get; }

        public override string ToString()
        {
            return BuchstabeKlein;
        }
    }
}
