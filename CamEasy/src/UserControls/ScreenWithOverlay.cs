/*
 * Basis der Bildschirme, über denen ein weiteres Bild (Meldung, Tastatur, Auswahl, Ladeanimation)
 * eingeblendet werden kann. Das eingeblendete View-Model ist das ActiveItem dieses Conductors; die
 * View (UserControlWithOverlay) legt es über ihren Inhalt. ShowOverlay... liefert eine Task, die
 * fertig wird, sobald das eingeblendete View-Model geschlossen ist. Ein neues Overlay legt sich über
 * ein offenes (das verdeckte wird deaktiviert und kommt nach dem Schließen des neuen wieder, so kehren
 * z.B. Einstellungen nach Tastatur oder Frage zurück). Die ...NotOverwrite-Varianten verdecken ein
 * offenes Overlay nicht, sondern werden danach gezeigt; ...WithoutBorder zeigt das Overlay ohne Rahmen.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Caliburn.Micro;
using CamEasy.ViewModels;

namespace CamEasy.UserControls
{
    public class ScreenWithOverlay : Conductor<Screen>
    {
        private readonly Dictionary<Screen, TaskCompletionSource<bool>> _offeneOverlays = new Dictionary<Screen, TaskCompletionSource<bool>>();
        private readonly Queue<Tuple<Screen, bool>> _wartendeOverlays = new Queue<Tuple<Screen, bool>>();
        private readonly List<Tuple<Screen, bool>> _verdeckteOverlays = new List<Tuple<Screen, bool>>();
        private bool _overlayMitRand;

        /// <summary>
        /// true, solange ein Overlay eingeblendet ist.
        /// </summary>
        public bool IsOverlayVisible
        {
            get { return ActiveItem != null; }
        }

        /// <summary>
        /// Ob das aktuelle Overlay mit Rahmen gezeigt wird.
        /// </summary>
        public bool OverlayMitRand
        {
            get { return _overlayMitRand; }
            private set
            {
                _overlayMitRand = value;
                NotifyOfPropertyChange(nameof(OverlayMitRand));
                NotifyOfPropertyChange(nameof(OverlayRandBreite));
            }
        }

        /// <summary>
        /// Rahmenbreite des Overlays für die View.
        /// </summary>
        public int OverlayRandBreite
        {
            get { return _overlayMitRand ? 2 : 0; }
        }

        public Task<T> ShowOverlay<T>(T viewModel) where T : Screen
        {
            return Einblenden(viewModel, true, true);
        }

        public Task<T> ShowOverlayNotOverwrite<T>(T viewModel) where T : Screen
        {
            return Einblenden(viewModel, true, false);
        }

        public Task<T> ShowOverlayWithoutBorder<T>(T viewModel) where T : Screen
        {
            return Einblenden(viewModel, false, true);
        }

        public Task<T> ShowOverlayWithoutBorderNotOverwrite<T>(T viewModel) where T : Screen
        {
            return Einblenden(viewModel, false, false);
        }

        /// <summary>
        /// Blendet die Ladeanimation ein, bis das zurückgegebene Objekt freigegeben wird.
        /// </summary>
        public IDisposable ShowLoading()
        {
            var loading = new LoadingAnimationViewModel();
            ShowOverlayWithoutBorder(loading);
            return new LadeAnzeige(loading);
        }

        private Task<T> Einblenden<T>(T viewModel, bool mitRand, bool überschreiben) where T : Screen
        {
            TaskCompletionSource<bool> tcs;
            if (!_offeneOverlays.TryGetValue(viewModel, out tcs))
            {
                tcs = new TaskCompletionSource<bool>();
                _offeneOverlays[viewModel] = tcs;
            }

            if (!überschreiben && ActiveItem != null && ActiveItem != viewModel)
            {
                _wartendeOverlays.Enqueue(Tuple.Create((Screen)viewModel, mitRand));
            }
            else if (ActiveItem != null && ActiveItem != viewModel)
            {
                _verdeckteOverlays.Add(Tuple.Create(ActiveItem, OverlayMitRand));
                OverlayMitRand = mitRand;
                ChangeActiveItem(viewModel, false);
            }
            else
            {
                OverlayMitRand = mitRand;
                ActivateItem(viewModel);
            }

            return WarteAufSchließen(tcs.Task, viewModel);
        }

        private static async Task<T> WarteAufSchließen<T>(Task geschlossen, T viewModel)
        {
            await geschlossen;
            return viewModel;
        }

        protected override void ChangeActiveItem(Screen newItem, bool closePrevious)
        {
            var vorher = ActiveItem;

            base.ChangeActiveItem(newItem, closePrevious);

            if (vorher != null && vorher != newItem && closePrevious)
            {
                Geschlossen(vorher);
            }

            if (ActiveItem == null && _verdeckteOverlays.Count > 0)
            {
                var verdeckt = _verdeckteOverlays[_verdeckteOverlays.Count - 1];
                _verdeckteOverlays.RemoveAt(_verdeckteOverlays.Count - 1);
                OverlayMitRand = verdeckt.Item2;
                ActivateItem(verdeckt.Item1);
            }
            else if (ActiveItem == null && _wartendeOverlays.Count > 0)
            {
                var nächstes = _wartendeOverlays.Dequeue();
                OverlayMitRand = nächstes.Item2;
                ActivateItem(nächstes.Item1);
            }

            NotifyOfPropertyChange(nameof(IsOverlayVisible));
        }

        /// <summary>
        /// Schließt auch ein verdecktes Overlay (der Conductor selbst schließt nur das aktive).
        /// </summary>
        public override void DeactivateItem(Screen item, bool close)
        {
            var verdeckt = _verdeckteOverlays.FindIndex(v => v.Item1 == item);
            if (close && verdeckt >= 0)
            {
                _verdeckteOverlays.RemoveAt(verdeckt);
                ScreenExtensions.TryDeactivate(item, true);
                Geschlossen(item);
                return;
            }

            base.DeactivateItem(item, close);
        }

        /// <summary>
        /// Beendet die Task, die ShowOverlay... für dieses View-Model geliefert hat.
        /// </summary>
        private void Geschlossen(Screen item)
        {
            TaskCompletionSource<bool> tcs;
            if (_offeneOverlays.TryGetValue(item, out tcs))
            {
                _offeneOverlays.Remove(item);
                tcs.TrySetResult(true);
            }
        }

        private sealed class LadeAnzeige : IDisposable
        {
            private LoadingAnimationViewModel _loading;

            public LadeAnzeige(LoadingAnimationViewModel loading)
            {
                _loading = loading;
            }

            public void Dispose()
            {
                _loading?.Close();
                _loading = null;
            }
        }
    }
}
