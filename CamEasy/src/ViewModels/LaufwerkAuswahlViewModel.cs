/*
 * Lists the removable drives, lets the user pick one and, after a yes/no question, copies
 * TextStorage.cpp.xml from that drive into the damage catalog. LaufwerkOk builds TextStoragePath
 * from CurrentDrive before it calls SchadenskatalogÜbernehmen, which reads that path, so the two
 * must run in that order. SchadenskatalogÜbernehmen copies the file through the shared
 * SchadenskatalogManager, reloads the catalog and resets its current storage. The result is
 * reported in an overlay message: on success the screen closes, and on failure it stays open so
 * another drive can be tried.
 */
using Caliburn.Micro;
using CamEasy.Schadenskatalog;
using CamEasy.UserControls;
using CamEasy.Views;
using Easy.DTO;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CamEasy.ViewModels
{
    public class LaufwerkAuswahlViewModel : ScreenWithOverlay
    {
        /// <summary>
        /// Shared catalog manager; the copy, the reload and the storage reset all go through this
        /// one instance.
        /// </summary>
        private SchadenskatalogManager _schadenskatalogManager;

        /// <summary>
        /// Replaced as a whole by LaufwerkAktualisieren rather than changed in place, so the view
        /// only sees complete lists.
        /// </summary>
        public List<DriveInfo> DriveList { get; set; } = new List<DriveInfo>();

        /// <summary>
        /// Root path of the chosen drive, set from outside this class; null means nothing is
        /// selected, and LaufwerkOk then only shows message s2469.
        /// </summary>
        public string CurrentDrive { get; set; }

        /// <summary>
        /// Written by LaufwerkOk just before SchadenskatalogÜbernehmen reads it; it is also
        /// inserted into the failure message s2606.
        /// </summary>
        public string TextStoragePath { get; set; }

        public LaufwerkAuswahlViewModel(SchadenskatalogManager schadenskatalogManager)
        {
            _schadenskatalogManager = schadenskatalogManager;
            // Fills DriveList at construction, so the list is already populated when the view
            // first binds to it.
            LaufwerkAktualisieren();
        }

        public void LaufwerkAbbruch()
        {
            TryClose();
        }

        public async void LaufwerkOk()
        {
            if (CurrentDrive != null)
            {
                // Example: CurrentDrive "E:\" gives "E:\TextStorage.cpp.xml", so the file must sit
                // in the drive's root folder.
                TextStoragePath = Path.Combine(CurrentDrive, "TextStorage.cpp.xml");


                // Starts at None and is written by the delegate through the closure, so any dialog
                // result other than Yes ends the method without copying.
                CMessageBoxResult msgBoxResult = CMessageBoxResult.None;
                System.Action showNotZipDialog = delegate ()
                {
                    msgBoxResult = CamEasyMessageBox.Show(pelriRel.App.GetResourceString("s2620"), "Info", CMessageBoxButton.YesNo);
                };

                var dispatcher = Dispatcher.CurrentDispatcher;

                // If the call is on the dispatcher's thread the dialog runs directly; otherwise
                // Invoke runs it synchronously, so msgBoxResult is set before the check below
                // reads it.
                if (dispatcher.CheckAccess())
                {
                    showNotZipDialog();
                }
                else
                {
                    dispatcher.Invoke(showNotZipDialog);
                }

                if (msgBoxResult == CMessageBoxResult.Yes)
                {
                    if (SchadenskatalogÜbernehmen())
                    {
                        // Success: the message is awaited first and the screen closes only after
                        // it has been dismissed.
                        await this.ShowOverlayWithoutBorder(new MeldungViewModel()
                        {
                            ShowWindow = true,
                            Message = pelriRel.App.GetResourceString("s315"),
                            MeldungTyp = MELDUNG_TYP.INFO
                        });
                        TryClose();
                    }
                    else
                    {
                        // Failure: the screen stays open with the path in the message, so the user
                        // can pick another drive and press OK again.
                        await this.ShowOverlayWithoutBorder(new MeldungViewModel()
                        {
                            ShowWindow = true,
                            Message = pelriRel.App.GetResourceString("s2606", TextStoragePath),
                            MeldungTyp = MELDUNG_TYP.INFO
                        });
                    }
                }
            }
            else
            {
                await this.ShowOverlayWithoutBorder(new MeldungViewModel()
                {
                    ShowWindow = true,
                    Message = pelriRel.App.GetResourceString("s2469"),
                    MeldungTyp = MELDUNG_TYP.INFO
                });
            }
        }

        /// <summary>
        /// Kopiert TextStoragePath in den Schadenskatalog und lädt ihn neu; false, wenn das nicht ging.
        /// </summary>
        internal bool SchadenskatalogÜbernehmen()
        {
            // A failed copy returns before the reload, so the catalog that is already loaded and
            // currentStorage stay as they were.
            if (!_schadenskatalogManager.KopiereSchadenskatalog(TextStoragePath))
                return false;

            _schadenskatalogManager.LoadSchadenskatalog();
            // The storage is reset only after the reload, so work starts empty against the newly
            // loaded catalog.
            _schadenskatalogManager.currentStorage = new Storage();
            return true;
        }

        public void LaufwerkAktualisieren()
        {
            // A new list is built and assigned at the end instead of clearing DriveList, so
            // bindings never see a half-filled list.
            var driveList = new List<DriveInfo>();
            
            foreach (var drive in DriveInfo.GetDrives().ToList())
            {
                // Only Removable drives are kept; fixed, network and optical drives are skipped,
                // and with no stick inserted the list is empty.
                if (drive.DriveType == DriveType.Removable)
                {
                    driveList.Add(drive);
                }
            }
            DriveList = driveList;
            // DriveList is a plain auto-property that does not notify by itself, so the view
            // learns about the new list only through this call.
            NotifyOfPropertyChange(nameof(DriveList));
        }

        /// <summary>
        /// Opens the dropdown of every ComboBox that is a direct child of the grid; other children,
        /// and combo boxes nested deeper, are left alone.
        /// </summary>
        public void OpenDropdown(Grid sender, System.EventArgs e)
        {
            foreach (var item in sender.Children)
            {
                ComboBox itemBox = item as ComboBox;
                if (itemBox != null)
                    itemBox.IsDropDownOpen = true;
            }
        }
    }
}
