/*
 * Loads a DirectShow filter from the first existing file in a list of candidate module paths or,
 * failing that, from the COM registration of its class id. It then exposes the filter's
 * IBaseFilter interface, its first input pin and its parameter configuration interface to derived
 * classes. Derived constructors choose InitFilter_x64 or InitFilter_x86 by process bitness. Each
 * runs the same steps in order: wrapper, name and base filter, input pin, config interface. Every
 * step has its own try block, so a failure is shown when enabled and the later steps still run.
 */
using System;
using System.Collections;
using Allatra.Utilities;
using DirectShowLib;
using DirectShowLib.Utils;
using DSFilter.FilterWrapper;
using System.Windows.Forms;
using Filter = Elecard.Utilities.Filter;

namespace DSFilter
{
	public abstract class FilterBase : FilterBaseSimple
	{
		/// <summary>
		/// Wrapper around the loaded filter module, set by the InitFilter methods and released in
		/// Dispose.
		/// </summary>
		protected FilterWrapper.IFilterWrapper elFilter;
		/// <summary>
		/// Parameter configuration interface taken from elFilter. Every parameter read, write and
		/// commit in this class and its subclasses goes through it.
		/// </summary>
		protected IModulConfigFilter aModuleConfig;

		protected FilterBase(bool displayInitErrors = true) : base(displayInitErrors)
		{
		}

		/// <summary>
		/// Exceptions are swallowed because an exception escaping a finalizer ends the process.
		/// </summary>
		~FilterBase()
		{
			try
			{
				Dispose();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Returns the path of the module file that was loaded, or an empty string when the filter
		/// came from the registration or loading failed. If LoadFromFile throws, control leaves the
		/// loop for the catch below and the registration fallback is skipped.
		/// </summary>
		protected override string InitFilter_x64(Guid clsidFilter)
		{
			string debuginfo = "";
			string fileInitFilter = "";
			try
			{
				foreach (string fileName in FileNamesX64)
				{
					// Overwritten on each pass, so an error message names only the path tried
					// last.
					debuginfo = fileName + Environment.NewLine;
					if (System.IO.File.Exists(fileName))
					{
						elFilter = new FilterWrapper_x64(Allatra.Utilities.Filter.LoadFromFile(fileName, ref clsidFilter));
						if (elFilter != null)
						{
							fileInitFilter = fileName;
							break;
						}
					}
				}

				// Fallback when no listed file exists: create the filter from its installed COM
				// class id, leaving fileInitFilter empty.
				if (elFilter == null && FilterGraphTools.IsThisComObjectInstalled(clsidFilter))
				{
					Allatra.Utilities.Filter f64 = new Allatra.Utilities.Filter(ref clsidFilter);
					elFilter = new FilterWrapper_x64(f64);
				}

				// Name holen
				aName = elFilter.Name;
				// Interface holen
				var extFilter = elFilter.GetIUnknown;
				// Turns the raw IUnknown pointer into a runtime callable wrapper so DirectShowLib
				// calls such as DsFindPin can use it as IBaseFilter.
				aBaseFilter = (IBaseFilter)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(extFilter);
			}
			catch (Exception ex)
			{
				if (_displayInitErrors)
				{
					ShowMessage(
						$"{ex}{Environment.NewLine}clsid: {clsidFilter}{Environment.NewLine}{debuginfo}");
				}
			}

			// Input Pin holen
			try
			{
				// Index 0 selects the first input pin. The separate try block keeps a failure here
				// from stopping the config lookup below.
				aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);
			}
			catch (Exception ex)
			{
				if (_displayInitErrors)
				{
					ShowMessage(ex + Environment.NewLine + debuginfo);
				}
			}

			try
			{
				aModuleConfig = elFilter.GetConfigInterface();
			}
			catch (Exception ex)
			{
				if (_displayInitErrors)
				{
					ShowMessage(ex + Environment.NewLine + debuginfo);
				}
			} 
			return fileInitFilter;
		}

		/// <summary>
		/// Same sequence as InitFilter_x64, using FileNamesX86 and the aliased Filter type, but it
		/// returns nothing, so the loaded path is not recorded.
		/// </summary>
		protected override void InitFilter_x86(Guid clsidFilter)
		{
			string debuginfo = "";
			try
			{
				foreach (string fileName in FileNamesX86)
				{
					debuginfo = fileName + Environment.NewLine;
					if (System.IO.File.Exists(fileName))
					{
						elFilter = new FilterWrapper.FilterWrapper(Filter.LoadFromFile(fileName, ref clsidFilter));
						if (elFilter != null)
						{
							break;
						}
					}
				}

				if (elFilter == null && FilterGraphTools.IsThisComObjectInstalled(clsidFilter))
				{
					Filter f64 = new Filter(ref clsidFilter);
					elFilter = new FilterWrapper.FilterWrapper(f64);
				}

				// Name holen
				aName = elFilter.Name;
				// Interface holen
				var extFilter = elFilter.GetIUnknown;
				aBaseFilter = (IBaseFilter)System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(extFilter);
			}
			catch (Exception ex)
			{
				if (_displayInitErrors)
				{
					ShowMessage(
						$"{ex}{Environment.NewLine}clsid: {clsidFilter}{Environment.NewLine}{debuginfo}");
				}
			}

			// Input Pin holen
			try
			{
				aPinIn = DsFindPin.ByDirection(aBaseFilter, PinDirection.Input, 0);
			}
			catch (Exception ex)
			{
				if (_displayInitErrors)
				{
					ShowMessage(ex + Environment.NewLine + debuginfo);
				}
			}

			try
			{
				aModuleConfig = elFilter.GetConfigInterface();
			}
			catch (Exception ex)
			{
				if (_displayInitErrors)
				{
					ShowMessage(ex + Environment.NewLine + debuginfo);
				}
			}
		}

		/// <summary>
		/// Control.FromHandle yields null when the handle belongs to no Windows Forms control in
		/// this process, so the page then gets no owner control.
		/// </summary>
		public void ShowPropertyPage(IntPtr hnd)
		{
			elFilter.ShowPropPage(Control.FromHandle(hnd), "");
		}

		/// <summary>
		/// Test/Demo Programm für Config Interface
		/// </summary>
		public void PrintParamsToConsole()
		{
			// Writes to the console a C# region with one Guid declaration per parameter from
			// EnumParams. Each id is wrapped in braces to parse as a Guid. For the name, spaces
			// become underscores and both parentheses become 'I', so a parameter named "Out (x)"
			// prints as CLSID_Out_IxI.
			ArrayList alArrayList = aModuleConfig.EnumParams();

			Console.WriteLine();
			Console.WriteLine("#region ParamGuid");
			foreach (var guid in alArrayList)
			{
				Guid paramGuid = new Guid("{" + guid + "}");
				try
				{
					ParamConfig param = aModuleConfig.GetParamConfig(ref paramGuid);

					var prm = 0;
					ArrayList arrayValue = new ArrayList();
					ArrayList arrayIndex = new ArrayList();
					// Valid values are enumerated but not printed. A parameter whose lookup throws
					// is skipped by the empty catch.
					param.EnumValidValues(ref prm, arrayValue, arrayIndex);
					Console.WriteLine("Guid CLSID_" + param.GetName().Replace(' ', '_').Replace('(', 'I').Replace(')', 'I') +
						" = new Guid(\"{" + guid.ToString().ToUpper() + "}\"); //");
				}
				catch
				{ }
			}
			Console.WriteLine("#endregion");
			Console.WriteLine();
		}


		/// <summary>
		/// Commits the parameter values written so far through aModuleConfig.
		/// </summary>
		public void McCommitChanges()
		{
			aModuleConfig.CommitChanges();
		}

		/// <summary>
		/// Runs the base cleanup first, then releases the wrapper and config interface. The null
		/// checks cover an initialisation that never set them.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			elFilter?.Dispose();
			aModuleConfig?.Dispose();
			elFilter?.Dispose();
		}
	}
}
