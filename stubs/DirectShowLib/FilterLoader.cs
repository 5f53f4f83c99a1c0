// Stand-in part shared by the vendor filter loaders Elecard.Utilities.Filter (x86, stubs/Elecard) and
// Allatra.Utilities.Filter (x64, 002): a filter is created from its CLSID (registered class) or from a filter
// file without registration, both in the stand-in DirectShow host, with its ModuleConfig parameter access.
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace DirectShowLib.StandIn
{
	public abstract class FilterLoader : IDisposable
	{
		private object m_pFilter;
		private IntPtr m_pUnknown;

		protected FilterLoader(object filter)
		{
			m_pFilter = filter;
		}

		/// <summary>Creates the registered filter class.</summary>
		protected FilterLoader(ref Guid clsid)
		{
			m_pFilter = ComClasses.Create(clsid);
		}

		/// <summary>Creates the filter class from a filter file, without registration.</summary>
		protected static object CreateFromFile(string fileName, Guid clsid)
		{
			object filter = ComClasses.CreateFromFile(fileName, clsid);
			if (filter == null)
			{
				throw new COMException("Class " + clsid + " not found in " + fileName, unchecked((int)0x80040154));
			}
			return filter;
		}

		public string Name
		{
			get
			{
				var standIn = m_pFilter as StandInFilter;
				return standIn != null ? standIn.FilterName : m_pFilter?.GetType().Name;
			}
		}

		/// <summary>IUnknown of the filter (one reference, released by Dispose).</summary>
		public IntPtr GetIUnknown()
		{
			if (m_pUnknown == IntPtr.Zero && m_pFilter != null)
			{
				m_pUnknown = Marshal.GetIUnknownForObject(m_pFilter);
			}
			return m_pUnknown;
		}

		public ModuleConfig GetConfigInterface()
		{
			var config = m_pFilter as IModuleConfig;
			if (config == null)
			{
				throw new COMException("No such interface supported", unchecked((int)0x80004002));
			}
			return new ModuleConfig(config);
		}

		/// <summary>Shows the filter's parameters on a property page in the parent control.</summary>
		public void ShowPropPage(Control parent, string title)
		{
			var config = m_pFilter as IModuleConfig;
			var page = new PropertyGrid { Dock = DockStyle.Fill, Text = title };
			var values = new Hashtable();
			if (config != null)
			{
				foreach (var param in config.EnumParams())
				{
					values[config.GetParamName(param) ?? param.ToString()] = config.GetParamValue(param);
				}
			}
			page.SelectedObject = values;
			parent?.Controls.Add(page);
		}

		public void Dispose()
		{
			if (m_pUnknown != IntPtr.Zero)
			{
				Marshal.Release(m_pUnknown);
				m_pUnknown = IntPtr.Zero;
			}
			m_pFilter = null;
		}
	}

	/// <summary>Parameter access of a filter (its ModuleConfig interface).</summary>
	public class ModuleConfig : IDisposable
	{
		private IModuleConfig m_pConfig;

		internal ModuleConfig(IModuleConfig config)
		{
			m_pConfig = config;
		}

		public bool IsParamSupported(ref Guid param)
		{
			return m_pConfig.IsParamSupported(param);
		}

		/// <summary>Current value; <paramref name="defaultValue"/> when the filter does not hold the parameter.</summary>
		public object GetParamValue(ref Guid param, object defaultValue)
		{
			return m_pConfig.IsParamSupported(param) ? m_pConfig.GetParamValue(param) : defaultValue;
		}

		public void SetParamValue(ref Guid param, object value)
		{
			int hr = m_pConfig.SetParamValue(param, value);
			if (hr < 0)
			{
				throw new COMException("Parameter " + param + " not supported", hr);
			}
		}

		public string GetParamName(ref Guid param)
		{
			return m_pConfig.GetParamName(param);
		}

		/// <summary>The parameter GUIDs as strings without braces.</summary>
		public ArrayList EnumParams()
		{
			var list = new ArrayList();
			foreach (var param in m_pConfig.EnumParams())
			{
				list.Add(param.ToString());
			}
			return list;
		}

		public void CommitChanges()
		{
			DsError.ThrowExceptionForHR(m_pConfig.CommitChanges());
		}

		public void Dispose()
		{
			m_pConfig = null;
		}
	}
}
