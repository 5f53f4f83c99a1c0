/*
 * Serializable project header plus the shared enums GRUPPE and FESTSTELLUNG_TYP, which give
 * several names to one value. Parsing either name of a value yields the same number, but turning a
 * shared value back into text may not give the name that was written.
 */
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

    /// <summary>
    /// Values start at 1 and skip 9, and no member is 0, so default(GRUPPE) matches no name.
    /// </summary>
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
        // Namen, unter denen 007 die Gruppen schreibt und liest (TextTastaturViewModel.GetGruppeFromTag)
        GrProjektname = PROJEKTNAME,
        GrBaustrasse = STRASSE,
        GrOrt = ORT,
        GrInspekteur = INSPEKTEUR,
        GrKanalnetzeigentuemer = AUFTRAGGEBER,
        GrAuftragnehmer = AUFTRAGNEHMER,
        GrKante = KANTENAME,
        GrBewertung = FESTSTELLUNG,
        GrAllgemein = NICHTS,
        // nur zum Anlegen der leeren Datei (FestwortspeicherManager.Load), keine Einträge
        Ethernettest = 11,
    }

    /// <summary>
    /// The distinct values run 1 to 7; default(FESTSTELLUNG_TYP), as in a freshly created
    /// FeststellungInfo, is 0 and matches no member.
    /// </summary>
    public enum FESTSTELLUNG_TYP
    {
        ABZWEIG = 1,
        BOGEN = 2,
        FESTSTELLUNG = 3,
        ANFANG = 4,
        ENDE = 5,
        INSPEKTIONSABBRUCH = 6,
        MARKIERUNG = 7,
        // Namen, unter denen 007 die Einträge schreibt (UntersuchungLiveViewModel)
        ABBRUCH = INSPEKTIONSABBRUCH,
        KNICK = BOGEN,
        // Namen des Web-Viewer-Exports (ProjektverwaltungViewModel), gleiche Texte wie die Einträge
        Serie = ANFANG,
        Rechts = ABZWEIG,
        /// <summary>
        /// Aliases chain, so Rechts45 resolves through KNICK to BOGEN, 2, and Abzweig through
        /// ABBRUCH to INSPEKTIONSABBRUCH, 6, not to ABZWEIG's 1.
        /// </summary>
        Rechts45 = KNICK,
        Rechts90Kurz = ENDE,
        Abzweig = ABBRUCH,
        Anmerkung = FESTSTELLUNG,
    }
}
