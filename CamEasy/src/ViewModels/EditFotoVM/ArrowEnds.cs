/*
 * Flags choosing which ends of a line carry an arrowhead; Both combines Start and End.
 */
using System;
using System.Windows;

namespace CamEasy.ViewModels.EditFotoVM
{
    [Flags]
    public enum ArrowEnds
    {
        None = 0,
        Start = 1,
        End = 2,
        Both = Start | End
    }
}
