/*
 * Defines two Yotei data sources and a disposable interface whose one method returns results
 * through ref parameters.
 */
using System;

namespace ActivitySchedule.Yotei
{
    enum YoteiDataTarget
    {
        FromCsvFile,
        FromServer,
    }

    interface IYoteiDataTarget : IDisposable
    {
        int mGetAndSetData(bool bSetOrNot, YoteiData InYotei, ref YoteiData OutYotei, ref string strOutMessage);
    }
}
