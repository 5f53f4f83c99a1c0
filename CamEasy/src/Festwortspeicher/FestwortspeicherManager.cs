/*
 * Keeps one fixed-word store in memory, backed by Festwortspeicher.xml in the store folder, and
 * exposes one group's entries as view models. Load creates the folder if it is missing. If the
 * file is missing, Load calls Save so there is a file to read, then deserializes the file on a
 * worker thread. Save adds an entry to the in-memory store and then writes the whole store back to
 * the file every time. Löschen clears the field and deletes the file, and its Load rebuilds the
 * default store. LoadFestwortspeicher has to run first, because Save with a null store only
 * creates an empty one and adds nothing.
 */
using Caliburn.Micro;
using CamEasy.Helpers;
using Easy.DTO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;


namespace CamEasy.Festwortspeicher
{
	public static class FestwortspeicherManager
	{
		private static Easy.DTO.Festwortspeicher _festwortspeicher;

		private static async Task Load()
		{
			if (!Directory.Exists(Global.Paths.GetFestwortspeicherFolder()))
			{
				Directory.CreateDirectory(Global.Paths.GetFestwortspeicherFolder());
			}
			if (!File.Exists(Path.Combine(Global.Paths.GetFestwortspeicherFolder(), "Festwortspeicher.xml")))
			{
				// When the field is still null, as on first start or after Löschen, Save takes its
				// else branch: it ignores both arguments and writes a new store that has only a
				// name, which the deserializer below then reads.
				Save(GRUPPE.Ethernettest, null);
			}

			_festwortspeicher = await Task.Run(() =>
			{
				return SerializationHelper.DeserializeFromFile<Easy.DTO.Festwortspeicher>(Path.Combine(Global.Paths.GetFestwortspeicherFolder(), "Festwortspeicher.xml"));
			});
		}

		public static async Task LoadFestwortspeicher()
		{
			await Load();
		}

		/// <summary>
		/// löscht die Datei auf dem PC
		/// </summary>
		public static async void Löschen()
		{
			if (File.Exists(Path.Combine(Global.Paths.GetFestwortspeicherFolder(), "Festwortspeicher.xml")))
			{
				// The field must be null before Load runs, so that Save writes a fresh empty store
				// and does not write the old contents back to the file.
				_festwortspeicher = default;
				File.Delete(Path.Combine(Global.Paths.GetFestwortspeicherFolder(), "Festwortspeicher.xml"));
				await Load();
			}
		}

		/// <summary>
		/// Adds nothing if eintrag is null or the group is Ethernettest. A missing group is created
		/// before the name is checked, so an entry with an empty Bezeichnung can still leave behind
		/// a new, empty group. The file is rewritten on every call.
		/// </summary>
		public static void Save(GRUPPE gruppe, FestwortspeicherEintrag eintrag)
		{
			if (_festwortspeicher != null)
			{
				if (eintrag != null && gruppe != GRUPPE.Ethernettest)
				{
					if (_festwortspeicher.Gruppen == null)
					{
						_festwortspeicher.Gruppen = new List<FestwortspeicherGruppe>();
					}
					if (!_festwortspeicher.Gruppen.Any(a => a.Typ == gruppe))
					{
						var grp = new FestwortspeicherGruppe();
						grp.Typ = gruppe;
						_festwortspeicher.Gruppen.Add(grp);
					}

					if (!string.IsNullOrEmpty(eintrag.Bezeichnung))
					{
						var gruppeEintrag = _festwortspeicher.Gruppen.Where(w => w.Typ == gruppe).FirstOrDefault();
						if (gruppeEintrag.Eintraege == null)
						{
							gruppeEintrag.Eintraege = new List<FestwortspeicherEintrag>();
						}

						// Duplicates are found by Bezeichnung alone. If a second entry has the
						// same name, the entry already stored is kept and the new one is dropped.
						if (!gruppeEintrag.Eintraege.Any(a => a.Bezeichnung == eintrag.Bezeichnung))
						{
							gruppeEintrag.Eintraege.Add(eintrag);
						}
					}
				}
			}
			else
			{
				_festwortspeicher = new Easy.DTO.Festwortspeicher();
				_festwortspeicher.Bezeichnung = "Easy Festwortspeicher";
			}

			SerializationHelper.SerializeToFile(_festwortspeicher, Path.Combine(Global.Paths.GetFestwortspeicherFolder(), "Festwortspeicher.xml"));
		}

		/// <summary>
		/// Builds a new list on each call. The list is empty when the store is not loaded, has no
		/// groups, or has no group of this type.
		/// </summary>
		public static List<FestwortSpeicherEintragViewModel> GetEinträgeFürGruppe(GRUPPE gruppe)
		{
			var eintraege = new List<FestwortSpeicherEintragViewModel>();
			eintraege.Clear();
			if (_festwortspeicher?.Gruppen != null && _festwortspeicher.Gruppen.Any())
			{
				var grp = _festwortspeicher.Gruppen.Where(g => g.Typ == gruppe).FirstOrDefault();
				if (grp != null && grp.Eintraege != null)
				{
					grp.Eintraege.ForEach(fe => {
						eintraege.Add(new FestwortSpeicherEintragViewModel(fe));
					});
				}
			}
			return eintraege;
		}
	}

	/// <summary>
	/// Copies only Bezeichnung from the entry. Setting the property changes this copy and raises
	/// the change notification, but the stored entry and the file stay as they were.
	/// </summary>
	public class FestwortSpeicherEintragViewModel : Screen
	{
		public FestwortSpeicherEintragViewModel(FestwortspeicherEintrag fwe)
		{
			_bezeichnung = fwe.Bezeichnung;
		}

		private string _bezeichnung;

		/// <summary>
		/// Wert
		/// </summary>
		public string Bezeichnung
		{
			get { return _bezeichnung; }
			set
			{
				_bezeichnung = value;
				NotifyOfPropertyChange("Bezeichnung");
			}
		}


	}


}
