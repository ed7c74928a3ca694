/*
 * Names two sides, SideA and SideB, which take the values 0 and 1.
 */
using System.Windows.Forms;

namespace ActivitySchedule.Yotei
{
    public enum NamaePlateSide
    {
        SideA,
        SideB,
    }

}
