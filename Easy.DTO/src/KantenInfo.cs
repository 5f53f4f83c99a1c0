/*
 * Serializable record linking a Material and an AbwasserArt with a name, size text, storage path,
 * folder name and number, and renaming and video flags.
 */
using System;

namespace Easy.DTO
{
    [Serializable]
    public class KantenInfo
    {
        public string Name;
        public Material Material;
        public string Durchmesser;
        public AbwasserArt Nutzung;
        public DateTime ErstellungsDatum;
        public string SpeicherPfad;
        public string OrdnerName;
        public int OrdnerNummer;
        public Boolean KannNameVeraendertWerden;
        public Boolean VideoAngelegt;
    }
}
