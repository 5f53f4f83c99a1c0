using System;
using System.Collections;
using System.Windows.Forms;
using DirectShowLib.StandIn;

namespace DSFilter.FilterWrapper
{
	/// <summary>
	/// Gemeinsame Sicht auf die Filter-Lader von Elecard (x86) und Allatra (x64), damit FilterBase beide gleich behandelt.
	/// </summary>
	public interface IFilterWrapper : IDisposable
	{
		string Name { get; }

		/// <summary>IUnknown des Filters.</summary>
		IntPtr GetIUnknown { get; }

		IModulConfigFilter GetConfigInterface();

		void ShowPropPage(Control parent, string title);
	}

	/// <summary>
	/// Parameterzugriff (ModuleConfig) eines Filters, unabhängig vom Lader.
	/// </summary>
	public interface IModulConfigFilter : IDisposable
	{
		bool IsParamSupported(ref Guid param);

		object GetParamValue(ref Guid param, object defaultValue);

		void SetParamValue(ref Guid param, object value);

		/// <summary>Guids der Parameter als Text (ohne Klammern).</summary>
		ArrayList EnumParams();

		ParamConfig GetParamConfig(ref Guid param);

		void CommitChanges();
	}

	/// <summary>
	/// Beschreibung eines Parameters: Name und gültige Werte.
	/// </summary>
	public class ParamConfig
	{
		private readonly string _name;
		private readonly IList _validValues;

		public ParamConfig(string name, IList validValues = null)
		{
			_name = name ?? "";
			_validValues = validValues ?? new ArrayList();
		}

		public string GetName()
		{
			return _name;
		}

		/// <summary>Füllt die gültigen Werte und ihre Indizes; <paramref name="count"/> = Anzahl.</summary>
		public void EnumValidValues(ref int count, ArrayList values, ArrayList indexes)
		{
			count = _validValues.Count;
			for (int i = 0; i < _validValues.Count; i++)
			{
				values?.Add(_validValues[i]);
				indexes?.Add(i);
			}
		}
	}

	/// <summary>Beide Lader stammen von FilterLoader (stubs/DirectShowLib) und haben dieselbe ModuleConfig.</summary>
	public abstract class FilterLoaderWrapper : IFilterWrapper
	{
		private readonly FilterLoader _filter;

		protected FilterLoaderWrapper(FilterLoader filter)
		{
			_filter = filter;
		}

		public string Name => _filter.Name;

		public IntPtr GetIUnknown => _filter.GetIUnknown();

		public IModulConfigFilter GetConfigInterface() => new ModulConfigFilter(_filter.GetConfigInterface());

		public void ShowPropPage(Control parent, string title) => _filter.ShowPropPage(parent, title);

		public void Dispose() => _filter.Dispose();
	}

	/// <summary>Lader Elecard.Utilities.Filter (32-Bit-Prozess).</summary>
	public class FilterWrapper : FilterLoaderWrapper
	{
		public FilterWrapper(Elecard.Utilities.Filter filter)
			: base(filter)
		{
		}
	}

	/// <summary>Lader Allatra.Utilities.Filter (64-Bit-Prozess).</summary>
	public class FilterWrapper_x64 : FilterLoaderWrapper
	{
		public FilterWrapper_x64(Allatra.Utilities.Filter filter)
			: base(filter)
		{
		}
	}

	/// <summary>IModulConfigFilter über die ModuleConfig des Laders.</summary>
	internal class ModulConfigFilter : IModulConfigFilter
	{
		private readonly ModuleConfig _config;

		internal ModulConfigFilter(ModuleConfig config)
		{
			_config = config;
		}

		public bool IsParamSupported(ref Guid param) => _config.IsParamSupported(ref param);

		public object GetParamValue(ref Guid param, object defaultValue) => _config.GetParamValue(ref param, defaultValue);

		public void SetParamValue(ref Guid param, object value) => _config.SetParamValue(ref param, value);

		public ArrayList EnumParams() => _config.EnumParams();

		public ParamConfig GetParamConfig(ref Guid param)
		{
			if (!_config.IsParamSupported(ref param))
			{
				throw new ArgumentException("Parameter not supported: " + param);
			}
			return new ParamConfig(_config.GetParamName(ref param));
		}

		public void CommitChanges() => _config.CommitChanges();

		public void Dispose() => _config.Dispose();
	}
}
