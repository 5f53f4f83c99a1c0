using System;

namespace Easy.DTO
{
    [Serializable]
    public class ProjektInfo
    {
        public string Name;
        public string Strasse;
        public string Ort;
        public Boolean KannNameVeraendertWerden;
        public string SpeicherPfad;
        public DateTime ErstellungsDatum;
        public string Inspekteur;
        public string Auftraggeber;
        public string Auftragnehmer;
        public double UtmO;
        public double UtmN;
        public Boolean IsNachträglichEinschreiben;
        public Boolean IsExportiert;
        public Boolean IsGeloescht;
        public string Version;
    }

    public enum GRUPPE
    {
        PROJEKTNAME = 1,
        STRASSE = 2,
        ORT = 3,
        INSPEKTEUR = 4,
        AUFTRAGGEBER = 5,
        AUFTRAGNEHMER = 6,
        KANTENAME = 7,
        FESTSTELLUNG = 8,
        NICHTS = 10,
    }

    public enum FESTSTELLUNG_TYP
    {
        ABZWEIG = 1,
        BOGEN = 2,
        FESTSTELLUNG = 3,
        ANFANG = 4,
        ENDE = 5,
        INSPEKTIONSABBRUCH = 6,
        MARKIERUNG = 7,
    }
}
