namespace CamEasy.ViewModels.BerichtVM
{
    public interface IEigenschaft : System.ComponentModel.INotifyPropertyChanged
    {
        string BezeichnungCode { get; }
        string BezeichnungText { get; }
        string WertCode { get; set; }
        string WertText { get; set; }
        /// <summary>
        /// Was eingegeben wurde
        /// </summary>
        string WertValue { get; set; }
        string Einheit { get; }
        /// <summary>
        /// 0=Text
        /// 1=Zahl (double?) 
        /// 2= Auswahliste
        /// </summary>
        int TypNr { get; }
        /// <summary>
        /// 0=Optional, 1=Pflicht
        /// </summary>
        int Pflicht { get; }
        /// <summary>
        /// Wert als Zahl, falls TypNr auf 1 (Zahl) ist.
        /// </summary>
        double? WertZahl { get; set; }
        /// <summary>
        /// (-1) -> Anzeige im Cockpit
        /// (-2) -> Anzeige im Cockpit, aber nicht vom Benutzer veränderbar (zB Trassenlängen Titelzeile)
        /// </summary>
        int? Settings { get; }
        PropertyTypes PropertyType { get; }
        /// <summary>
        /// -10 für COCKPIT- Anzeige
        /// </summary>
        int SonderEigenschaft { get; }
        /// <summary>
        /// Wird für das Cockpit-Ampelsystem verwendet.
        /// </summary>
        bool IsFilledOut { get; }
        void SetAuswahl(string newEigenschaftAuswahllisteCode);
        void SelectElementAuswahlliste(string code);
        void ClearAuswahl();

        bool KannVerändertWerden { get; }
    }

    public interface IEigenschaftExtended
    {
        string WertValue2 { get; set; }
    }

    public enum PropertyTypes
    {
        PROJECT = 0,
        AREA,
        AUFTRAG,
        GRUNDSTÜCK,
        UNTERSUCHUNGSOBJECT,
        UNTERSUCHUNG,
        ZUSTANDSKLASSIFIZIERUNG
    }
}
