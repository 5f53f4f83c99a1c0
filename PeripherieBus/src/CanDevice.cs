/*
 * A plain data holder: five UInt16 values and one DateTime, each behind a get/set property that
 * stores and returns its value unchanged, with no validation, range check or change notification.
 */
using System;

namespace PeripherieBus
{
  public class CanDevice
  {
    /// <summary>
    /// Nothing in the class assigns this, so it reads as DateTime.MinValue until a caller sets the
    /// property.
    /// </summary>
    private DateTime _versionsDatum_AlteAnmeldung;

    private UInt16 _artikelNr_AlteAnmeldung;
    private UInt16 _platinenNr;
    private UInt16 _platinenRev;
    private UInt16 _software_Jahr;
    private UInt16 _software_KW;

    public UInt16 ArtikelNr_AlteAnmeldung
    {
      get { return _artikelNr_AlteAnmeldung; }
      set { _artikelNr_AlteAnmeldung = value; }
    }

    public UInt16 PlatinenNr
    {
      get { return _platinenNr; }
      set { _platinenNr = value; }
    }

    public UInt16 PlatinenRev
    {
      get { return _platinenRev; }
      set { _platinenRev = value; }
    }

    public UInt16 Software_Jahr
    {
      get { return _software_Jahr; }
      set { _software_Jahr = value; }
    }

    public UInt16 Software_KW
    {
      get { return _software_KW; }
      set { _software_KW = value; }
    }

    public DateTime VersionsDatum_AlteAnmeldung
    {
      get { return _versionsDatum_AlteAnmeldung; }
      set { _versionsDatum_AlteAnmeldung = value; }
    }
  }
}
