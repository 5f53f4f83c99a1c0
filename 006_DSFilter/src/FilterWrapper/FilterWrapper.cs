using System;
using System.Collections;
using System.Windows.Forms;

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

	/// <summary>Lader Elecard.Utilities.Filter (32-Bit-Prozess).</summary>
	public class FilterWrapper : IFilterWrapper
	{
		private readonly Elecard.Utilities.Filter _filter;

		public FilterWrapper(Elecard.Utilities.Filter filter)
		{
			_filter = filter;
		}

		public string Name => _filter.Name;

		public IntPtr GetIUnknown => _filter.GetIUnknown();

		public IModulConfigFilter GetConfigInterface()
		{
			var config = _filter.GetConfigInterface();
			return new ModulConfigFilter(
				(ref Guid p) => config.IsParamSupported(ref p),
				(ref Guid p, object d) => config.GetParamValue(ref p, d),
				(ref Guid p, object v) => config.SetParamValue(ref p, v),
				(ref Guid p) => config.GetParamName(ref p),
				config.EnumParams, config.CommitChanges, config.Dispose);
		}

		public void ShowPropPage(Control parent, string title) => _filter.ShowPropPage(parent, title);

		public void Dispose() => _filter.Dispose();
	}

	/// <summary>Lader Allatra.Utilities.Filter (64-Bit-Prozess).</summary>
	public class FilterWrapper_x64 : IFilterWrapper
	{
		private readonly Allatra.Utilities.Filter _filter;

		public FilterWrapper_x64(Allatra.Utilities.Filter filter)
		{
			_filter = filter;
		}

		public string Name => _filter.Name;

		public IntPtr GetIUnknown => _filter.GetIUnknown();

		public IModulConfigFilter GetConfigInterface()
		{
			var config = _filter.GetConfigInterface();
			return new ModulConfigFilter(
				(ref Guid p) => config.IsParamSupported(ref p),
				(ref Guid p, object d) => config.GetParamValue(ref p, d),
				(ref Guid p, object v) => config.SetParamValue(ref p, v),
				(ref Guid p) => config.GetParamName(ref p),
				config.EnumParams, config.CommitChanges, config.Dispose);
		}

		public void ShowPropPage(Control parent, string title) => _filter.ShowPropPage(parent, title);

		public void Dispose() => _filter.Dispose();
	}

	/// <summary>IModulConfigFilter über die ModuleConfig eines der beiden Lader.</summary>
	internal class ModulConfigFilter : IModulConfigFilter
	{
		internal delegate bool ParamTest(ref Guid param);
		internal delegate object ParamGet(ref Guid param, object defaultValue);
		internal delegate void ParamSet(ref Guid param, object value);
		internal delegate string ParamName(ref Guid param);

		private readonly ParamTest _isSupported;
		private readonly ParamGet _get;
		private readonly ParamSet _set;
		private readonly ParamName _name;
		private readonly Func<ArrayList> _enum;
		private readonly Action _commit;
		private readonly Action _dispose;

		internal ModulConfigFilter(ParamTest isSupported, ParamGet get, ParamSet set, ParamName name, Func<ArrayList> enumParams,
			Action commit, Action dispose)
		{
			_isSupported = isSupported;
			_get = get;
			_set = set;
			_name = name;
			_enum = enumParams;
			_commit = commit;
			_dispose = dispose;
		}

		public bool IsParamSupported(ref Guid param) => _isSupported(ref param);

		public object GetParamValue(ref Guid param, object defaultValue) => _get(ref param, defaultValue);

		public void SetParamValue(ref Guid param, object value) => _set(ref param, value);

		public ArrayList EnumParams() => _enum();

		public ParamConfig GetParamConfig(ref Guid param)
		{
			if (!_isSupported(ref param))
			{
				throw new ArgumentException("Parameter not supported: " + param);
			}
			return new ParamConfig(_name(ref param));
		}

		public void CommitChanges() => _commit();

		public void Dispose() => _dispose();
	}
}
