/*
 * Defines a device record holding a fixed id and name, and the contract a manager implements to
 * list, connect to and configure such devices. Callers learn of changes through the events and,
 * because the contract extends INotifyPropertyChanged, through PropertyChanged; the
 * ObservableCollection also raises notices when its items change.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace IPushBodyManager
{
    public class PushBuddy
    {
        /// <summary>
        /// Both properties are get-only, so the name and id stay as the constructor sets them.
        /// </summary>
        public string Name { get;}
        public string Id { get; }    


        public PushBuddy(string id, string name)
        {
            Id = id;
            Name = name;
        }
    }
    public interface IPushBuddyManager:INotifyPropertyChanged
    {   

        bool IsConnected { get; }
        event Action<decimal> StationierungChanged;
        event Action<bool> ConnectionResult;
        event Action ConnectionConfirmed;
        event Action NewPushBuddyFound;
        event Action ConnectionLost;
        void UpdatePushBuddies();
        void ConnectPushBuddy(PushBuddy pushBuddy);
        void SendSeriennummer(int seriennummer);
        void DisconnectPushBuddy();
        void Dispose();
        string GetPushBuddyNummer(string pbName);
        void StartUpdatePushBuddies();
        ObservableCollection<PushBuddy> PushBuddies { get; }
        string PushBuddyNummer { get; }
        PushBuddy ConnectedPushBuddy { get; set; }
        void SetGeschwindigkeit(int geschwindigkeit);
        void SetSpreizerRichtung(byte spreizerRichtung);
        bool AllowInpsectedMeterToCloud { get; set; }
        bool CanConfigured { get; }
        bool IsConnectConfirmed { get; }
        /// <summary>
        /// These settings are nullable ints, so each can hold no value as well as a number.
        /// </summary>
        int? SendSchlupfFaktor { get; set; }
        int? SendKlemmzeit { get; set; }
        int? SendKlemmdauer { get; set; }
        int? SendKlemmzyklen { get; set; }
        int? SendStillstandsDetektionsZeit { get; set; }
        int? SendHubkraft { get; set; }
        int? SendMotorstrom { get; set; }
    }
}
