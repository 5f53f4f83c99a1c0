/*
 * Textfeld mit Bildschirmtastatur (TextTastaturViewModel): Titel und Anfangstext des Felds und die
 * Tastatur (TastaturViewModel), deren Tasten Zeichen an das Feld geben; die Tastatur kennt die in
 * Namen unzulässigen Zeichen (Global.Hilfsklasse.IllegaleZeichen).
 */
using Caliburn.Micro;
using CamEasy.ViewModels;

namespace CamEasy.TextBoxCustom
{
    public class TextTastaturVM : PropertyChangedBase
    {
        public TextTastaturVM(string title, string text, bool isPfadOderDateiName, bool isTastaturSichtbar)
        {
            Title = title;
            Text = text;
            IsPfadOderDateiName = isPfadOderDateiName;
            IsTastaturSichtbar = isTastaturSichtbar;
            TastaturViewModel = new TastaturViewModel();
            TastaturViewModel.IllegaleZeichen = Global.Hilfsklasse.IllegaleZeichen;
        }

        public string Title { get; }

        public string Text { get; }

        public bool IsPfadOderDateiName { get; }

        public bool IsTastaturSichtbar { get; }

        public TastaturViewModel TastaturViewModel { get; }
    }
}
