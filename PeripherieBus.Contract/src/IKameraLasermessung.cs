/*
 * Declares the laser measurement calls (start, single start, abort, test and switching the laser)
 * plus two events and a read-only float distance. OnLasermessungFertig is part of the contract, so
 * code outside the implementer can call it.
 */
using System;

namespace PeripherieBus.Contract
{
public interface IKameraLasermessung
    {
        event Action LasermessungFertig;
        event Action<double> FindeLaserpunkt;

        float AbstandLaserInMM { get; }

        void LasermessungStart();
        void LasermessungSingleStart();
        void LasermessungAbbruch();
        void LasermessungTest(bool result);
        void SetLaser(bool val);
        void OnLasermessungFertig();
    }
}
