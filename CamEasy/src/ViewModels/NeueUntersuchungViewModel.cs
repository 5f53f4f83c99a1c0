/*
 * Backs the dialog for a new Untersuchung: Ok and Cancel record the outcome in DialogResult and
 * close the screen, while three string collections with matching selected values supply choice
 * lists. RefreshEigenschaften refills one such collection from the lines of a text file and
 * returns the previous selection if it is still among them.
 */
using Caliburn.Micro;
using CamEasy.UserControls;
using System;
using System.Linq;
using System.Threading.Tasks;
using Settings = CamEasy.Properties.Settings;
using System.IO;
using System.Collections.ObjectModel;
using pelriRel;

namespace CamEasy.ViewModels
{
    public class NeueUntersuchungViewModel : ScreenWithOverlay
    {

        protected override void OnActivate()
        {
            base.OnActivate();

        }

        /// <summary>
        /// Clears the collection at once, reads the file on a worker thread and adds its lines back
        /// through the captured synchronization context, so it must be called from a thread that
        /// has one; a missing file leaves the collection empty.
        /// </summary>
        private async Task<string> RefreshEigenschaften(ObservableCollection<string> collection, string fileName,string selectedEigenschaft)
        {
            string lastSelectedEigenschaft = selectedEigenschaft;

            collection.Clear();
            await Task.Run(() =>
              {
                  if (File.Exists(fileName))
                  {
                      return File.ReadAllLines(fileName).ToList();
                  }

                  return null;
              }).ContinueWith((t) =>
              {
                  t.Result?.ForEach(collection.Add);
              }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());

            // Returns null when the previous selection is absent from the new lines.
            return collection.FirstOrDefault(e => e == lastSelectedEigenschaft);
        }

        public override string DisplayName
        {
            get
            {
                return App.GetResourceString("s487");
            }
            // Assignments are ignored; the title always comes from the resource string.
            set
            {
            }
        }

        public void Ok()
        {
            DialogResult = true;
            TryClose();
        }


        public void Cancel()
        {
            DialogResult = false;
            TryClose();
        }

        /// <summary>
        /// Null until Ok or Cancel runs.
        /// </summary>
        public bool? DialogResult { get; private set; }
        public ObservableCollection<string> Eigenschaften1 { get; } = new ObservableCollection<string>(); 
        public ObservableCollection<string> Eigenschaften2 { get; } = new ObservableCollection<string>();
        public ObservableCollection<string> Eigenschaften3 { get; } = new ObservableCollection<string>();

        string _selectedEigenschaft1;
        public string SelectedEigenschaft1
        {
            get { return _selectedEigenschaft1; }
            set
            {
                if (value == _selectedEigenschaft1)
                    return;
                _selectedEigenschaft1 = value;
                NotifyOfPropertyChange(() => SelectedEigenschaft1);
            }
        }

        string _selectedEigenschaft2;
        public string SelectedEigenschaft2
        {
            get { return _selectedEigenschaft2; }
            set
            {
                if (value == _selectedEigenschaft2)
                    return;
                _selectedEigenschaft2 = value;
                NotifyOfPropertyChange(() => SelectedEigenschaft2);
            }
        }

        string _selectedEigenschaft3;
        public string SelectedEigenschaft3
        {
            get { return _selectedEigenschaft3; }
            set
            {
                if (value == _selectedEigenschaft3)
                    return;
                _selectedEigenschaft3 = value;
                NotifyOfPropertyChange(() => SelectedEigenschaft3);
            }
        }
    }
}
