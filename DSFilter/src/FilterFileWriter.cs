/*
 * Creates a file writer filter by class ID for the process bitness and controls its target through
 * IFileSinkFilter. Setting FileName passes no media type and throws on a failing HRESULT.
 */
using DirectShowLib;
using System;
using System.Runtime.InteropServices;

namespace DSFilter
{
    /// <summary>
    /// DS Filter FileWriter
    /// </summary>
    public class FilterFileWriter : FilterBase
    {
        private readonly IFileSinkFilter _fileSinkFilter;

        public IFileSinkFilter FileSinkFilter
        {
            get { return _fileSinkFilter; }
        }

        public string FileName
        {
            set
            {
                int hr = _fileSinkFilter.SetFileName(value, null);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        public FilterFileWriter() :
             base(true)
        {
            Guid clsidFilterGUID = new Guid("{8596E5F0-0DA5-11D0-BD21-00A0C911CE86}");

            if (Environment.Is64BitProcess)
                InitFilter_x64(clsidFilterGUID);
            else
                InitFilter_x86(clsidFilterGUID);

            // The cast throws if the created filter does not expose IFileSinkFilter.
            _fileSinkFilter = (IFileSinkFilter)aBaseFilter;
        }
    }
}
