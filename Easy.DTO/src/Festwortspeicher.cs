/*
 * Three serializable levels: a named store holds groups, each tagged with a GRUPPE value and
 * holding label-only entries; lists stay null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Easy.DTO
{
    [Serializable]
    public class Festwortspeicher
    {
        public string Bezeichnung;
        public List<FestwortspeicherGruppe> Gruppen;
    }

    [Serializable]
    public class FestwortspeicherGruppe
    {
        public string Bezeichnung;
        public GRUPPE Typ;
        public List<FestwortspeicherEintrag> Eintraege;
    }

    [Serializable]
    public class FestwortspeicherEintrag
    {
        public string Bezeichnung;
    }
}
