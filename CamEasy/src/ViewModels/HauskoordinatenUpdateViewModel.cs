namespace CamEasy.ViewModels
{
  using Hauskoordinaten;
  using Newtonsoft.Json;
  using System;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Net;
  using System.Net.Http;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;

  public class HauskoordinatenUpdateViewModel
  {
    private static string PATH_HAUSKOORDINATEN => Global.Paths.HAUSKOORDINATEN_ORDNER ?? @"C:\Hausumringe\";
    private const string FILENAME_BIN_UTM = "HauskoordinatenUTM.bin";
    private const string FILENAME_BIN_PGO = "HauskoordinatenPGO.bin";
    private const string FILENAME_BIN_PGOSH = "HauskoordinatenPGOSH.bin";

    private HauskoordinatenIdentifier _hauskoordinatenIdentifier;

    private Version _hkInstalliert;

    private string _hkOnline;

    public Version HkInstalliert
    {
      get
      {
        return _hkInstalliert;
      }

      set
      {
        _hkInstalliert = value;
      }
    }

    public string HkOnline
    {
      get
      {
        return _hkOnline;
      }

      set
      {
        _hkOnline = value;
      }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="HauskoordinatenUpdateViewModel"/> class.
    /// </summary>
    public HauskoordinatenUpdateViewModel()
    {
      _hauskoordinatenIdentifier = new HauskoordinatenIdentifier();
    }

    public Version GetInstalledHausskoordinatenVersion()
    {
      Version version = null;

      var hkVersion = _hauskoordinatenIdentifier.IdentifyVersionFromDir(PATH_HAUSKOORDINATEN);

      if (hkVersion != null)
      {
        version = new Version(hkVersion.Date.Year, hkVersion.Date.Month, hkVersion.Date.Day);
      }
      else
      {
        var diHK = new DirectoryInfo(PATH_HAUSKOORDINATEN);

        if (diHK.Exists)
        {
          var diUTM = new FileInfo(System.IO.Path.Combine(diHK.FullName, FILENAME_BIN_UTM));
          var diPgo = new FileInfo(System.IO.Path.Combine(diHK.FullName, FILENAME_BIN_PGO));
          var diPgoSh = new FileInfo(System.IO.Path.Combine(diHK.FullName, FILENAME_BIN_PGOSH));

          if (diUTM.Exists && diPgo.Exists && diPgoSh.Exists)
          {
            version = new Version(2099, 1, 1);
          }
        }
      }

      return version;
    }

    public void StartHauskoordinatenDownload()
    {
      UpdateHauskoordinaten().Wait();
    }

    public async Task UpdateHauskoordinaten()
    {
      HkInstalliert = GetInstalledHausskoordinatenVersion();

      int major = 0;
      int minor = 0;
      int build = 0;

      if (HkInstalliert != null)
      {
        major = HkInstalliert.Major;
        minor = HkInstalliert.Minor;
        build = HkInstalliert.Build;
      }

      var downloadUrl = await GetHauskoordinatenUpdateLink(major, minor, build);

      if (!string.IsNullOrEmpty(downloadUrl))
      {
        var name = downloadUrl.Substring(downloadUrl.LastIndexOf('/') + 1);

        var tempDir = Path.Combine(PATH_HAUSKOORDINATEN, "Update");

        if (!Directory.Exists(tempDir))
        {
          Directory.CreateDirectory(tempDir);
        }

        if (!TryDownloadFile(new Uri(downloadUrl), GetPathInside(tempDir, name)))
        {
          return;
        }

        using (var archive = ZipFile.Open(GetPathInside(tempDir, name), ZipArchiveMode.Read, Encoding.GetEncoding(850)))
        {
          archive.Entries.Where(o => o.Name == string.Empty && !Directory.Exists(GetPathInside(PATH_HAUSKOORDINATEN, o.FullName))).ToList().ForEach(o => Directory.CreateDirectory(GetPathInside(PATH_HAUSKOORDINATEN, o.FullName)));
          archive.Entries.Where(o => o.Name != string.Empty).ToList().ForEach(e => e.ExtractToFile(GetPathInside(PATH_HAUSKOORDINATEN, e.FullName), true));
        }

        var dnArray = downloadUrl.Split('/');

        HkOnline = pelriRel.App.GetResourceString("s1414") + " " + dnArray.LastOrDefault();
      }
      else
      {
        HkOnline = pelriRel.App.GetResourceString("s223");
      }
    }

    private static string GetPathInside(string baseDir, string relativePath)
    {
      var basePath = Path.GetFullPath(baseDir);
      if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
      {
        basePath += Path.DirectorySeparatorChar;
      }

      var fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath));
      if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
      {
        throw new IOException("Path lies outside of the target directory: " + relativePath);
      }

      return fullPath;
    }

    public bool TryDownloadFile(Uri address, string fileName)
    {
      bool bResult = false;

      using (WebClient myWebClient = new WebClient())
      {
        try
        {
          myWebClient.DownloadFile(address, fileName);
          bResult = true;
        }
        catch (Exception)
        {
          return bResult;
        }
      }

      return bResult;
    }

    public async Task<string> GetHauskoordinatenUpdateLink(int major, int minor, int build)
    {
      var client = new HauskoordinatenClient();
      return await client.GetHauskoordinatenAsync(major, minor, build);
    }
  }

  [System.CodeDom.Compiler.GeneratedCode("NSwag", "11.20.1.0 (NJsonSchema v9.11.0.0 (Newtonsoft.Json v9.0.0.0))")]
  public class HauskoordinatenClient
  {
    private string _baseUrl = CamEasy.Properties.Settings.Default.HauskoordinatenUpdateUrl;
    private System.Lazy<JsonSerializerSettings> _settings;

    public HauskoordinatenClient()
    {
      _settings = new System.Lazy<JsonSerializerSettings>(() => new JsonSerializerSettings());
    }

    public string BaseUrl
    {
      get { return _baseUrl; }
      set { _baseUrl = value; }
    }

    protected JsonSerializerSettings JsonSerializerSettings { get { return _settings.Value; } }

    /// <summary>
    /// Get
    /// </summary>
    /// <returns>OK</returns>
    /// <exception cref="Exception">A server side error occurred.</exception>
    public System.Threading.Tasks.Task<string> GetHauskoordinatenAsync(int major, int minor, int build)
    {
      return GetHauskoordinatenAsync(major, minor, build, System.Threading.CancellationToken.None);
    }

    /// <summary>
    /// Get
    /// </summary>
    /// <returns>OK</returns>
    /// <exception cref="Exception">A server side error occurred.</exception>
    public async System.Threading.Tasks.Task<string> GetHauskoordinatenAsync(int major, int minor, int build, System.Threading.CancellationToken cancellationToken)
    {
      var urlBuilder_ = new System.Text.StringBuilder();
      urlBuilder_.Append(BaseUrl != null ? BaseUrl.TrimEnd('/') : "").Append("/api/Hauskoordinaten/{major}/{minor}/{build}");
      urlBuilder_.Replace("{major}", System.Uri.EscapeDataString(ConvertToString(major, System.Globalization.CultureInfo.InvariantCulture)));
      urlBuilder_.Replace("{minor}", System.Uri.EscapeDataString(ConvertToString(minor, System.Globalization.CultureInfo.InvariantCulture)));
      urlBuilder_.Replace("{build}", System.Uri.EscapeDataString(ConvertToString(build, System.Globalization.CultureInfo.InvariantCulture)));

      var client_ = new System.Net.Http.HttpClient();
      try
      {
        using (var request_ = new System.Net.Http.HttpRequestMessage())
        {
          request_.Method = new System.Net.Http.HttpMethod("GET");
          request_.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));

          var urlBuilder_2 = urlBuilder_.ToString();
          request_.RequestUri = new System.Uri(urlBuilder_2, System.UriKind.RelativeOrAbsolute);

          var response_ = await client_.SendAsync(request_, System.Net.Http.HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
          try
          {
            var headers_ = System.Linq.Enumerable.ToDictionary(response_.Headers, h_ => h_.Key, h_ => h_.Value);
            if (response_.Content != null && response_.Content.Headers != null)
            {
              foreach (var item_ in response_.Content.Headers)
                headers_[item_.Key] = item_.Value;
            }

            var status_ = ((int)response_.StatusCode).ToString();
            if (status_ == "200")
            {
              var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
              try
              {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<string>(responseData_, _settings.Value);
              }
              catch (System.Exception exception)
              {
                throw new System.Exception("Could not deserialize the response body.", exception);
              }
            }
            else
              if (status_ != "200" && status_ != "204")
            {
              var responseData_ = response_.Content == null ? null : await response_.Content.ReadAsStringAsync().ConfigureAwait(false);
              throw new System.Exception("The HTTP status code of the response was not expected (" + (int)response_.StatusCode + ").");
            }

            return default(string);
          }
          finally
          {
            if (response_ != null)
              response_.Dispose();
          }
        }
      }
      finally
      {
        if (client_ != null)
          client_.Dispose();
      }
    }

    private string ConvertToString(object value, System.Globalization.CultureInfo cultureInfo)
    {
      if (value is byte[])
      {
        return System.Convert.ToBase64String((byte[])value);
      }
      else
        if (value != null && value.GetType().IsArray)
      {
        var array = System.Linq.Enumerable.OfType<object>((System.Array)value);
        return string.Join(",", System.Linq.Enumerable.Select(array, o => ConvertToString(o, cultureInfo)));
      }

      return System.Convert.ToString(value, cultureInfo);
    }

  }
}
