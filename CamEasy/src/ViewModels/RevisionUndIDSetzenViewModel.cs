/*
 * Input dialog for a revision and an ID. Both start at 0, which the caller treats as nothing to
 * program, and DcOkExecute closes the overlay so the awaiting caller can read Rev and ID.
 */
using Caliburn.Micro;
using System.Windows;

namespace CamEasy.ViewModels
{
   public class RevisionUndIDSetzenViewModel : Screen
    {
        private int _id;
        private int _rev;

        #region commands

        public void DcOkExecute()
        {
            TryClose();
        }
    
        public int ID
        {
            get { return _id; }
            set { _id = value; NotifyOfPropertyChange(nameof(ID)); }
        }

        public int Rev
        {
            get { return _rev; }
            set { _rev = value; NotifyOfPropertyChange(nameof(Rev)); }
        }

       public string Title { get => "Revision und ID setzen"; }

      #endregion
    }
}
