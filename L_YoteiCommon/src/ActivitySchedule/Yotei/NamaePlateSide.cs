using System.Windows.Forms;

namespace ActivitySchedule.Yotei
{
    public enum NamaePlateSide
    {
        SideA,
        SideB,
        // 同じ2つの面の別名
        Omote = SideA, Left = SideA, e_NamaePlate_1 = SideA, Show = SideA,
        Ura = SideB, Right = SideB, e_NamaePlate_2 = SideB, Hide = SideB,
    }

}
