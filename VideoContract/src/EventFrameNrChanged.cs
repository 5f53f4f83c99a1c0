using System;


namespace VideoContract
{
    /// <summary>
    /// Meldet wenn die Anzahl der aufgenommenen Frames
    /// sich verändert hat.
    /// Parameter ist die Anzahl der Frames vom VideoInkrement und vom VideoWriteSinkFilter
    /// Part frameNr
    /// Part imageDiffFactor Anzahl der Bilddifferenzen prozentuell errechnet (StillImageTimer wird hierüber informiert)
    /// </summary>
    public delegate void EventFrameNrChanged(long frameNr, System.Nullable<double> imageDiffFactor);
}
